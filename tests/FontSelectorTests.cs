/*
 * Checks the FontSelector mod on two fronts. A mod object is made while its plugin is disabled,
 * and the plugin is then disabled or removed; afterwards the labels must hold the expected font
 * names and sizes. ModConfiguration must keep a known font and size, replace unknown ones with
 * defaults, and give null for a broken or missing file. The plugin list is a shared singleton, so
 * each test removes the plugin it added.
 */
using System.IO;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using FontSelector;
using UnityEngine;
using Xunit;

public class FontSelectorTests
{
    private static UIDynamicFont Label(string fontName, int size)
    {
        UILabel label = new GameObject(fontName, typeof(UILabel)).GetComponent<UILabel>();
        UIDynamicFont font = new UIDynamicFont { name = fontName, size = size, baseFont = new Font { fontNames = new[] { fontName } } };
        label.font = font;
        return font;
    }

    private static void AssertFontsPutBack(System.Action<PluginManager.PluginInfo> change)
    {
        UIDynamicFont openSans = Label("OpenSans-Regular", 20);
        UIDynamicFont condensed = Label("HenriettaCondensed-Regular", 16);
        UIDynamicFont other = Label("Other", 12);
        // The plugin starts disabled, and the mod object is made only after it is listed.
        PluginManager.PluginInfo plugin = new PluginManager.PluginInfo(ModInfo.NAME, false);
        PluginManager.instance.AddPlugin(plugin);
        new ModInfo();

        change(plugin);

        // The OpenSans and Henrietta Condensed labels are expected to map to DejaVu faces, while
        // the label named "Other" keeps its own font.
        Assert.Equal(new[] { "DejaVu Sans" }, openSans.baseFont.fontNames);
        Assert.Equal(new[] { "DejaVu Sans Condensed" }, condensed.baseFont.fontNames);
        Assert.Equal(new[] { "Other" }, other.baseFont.fontNames);
        // Every label is expected at 16 whatever it started at (20, 16 and 12).
        Assert.Equal(new[] { 16, 16, 16 }, new[] { openSans.size, condensed.size, other.size });
        // In the removal test this second removal finds nothing and only raises
        // eventPluginsChanged again.
        PluginManager.instance.RemovePlugin(plugin);
    }

    [Fact]
    public void DisablingThePluginPutsTheFontsBack()
    {
        AssertFontsPutBack(plugin => plugin.isEnabled = false);
    }

    [Fact]
    public void RemovingThePluginPutsTheFontsBack()
    {
        AssertFontsPutBack(plugin => PluginManager.instance.RemovePlugin(plugin));
    }

    [Fact]
    public void SettingsFileKeepsOnlyKnownFontsAndSizes()
    {
        string path = Path.GetTempFileName();
        ModConfiguration.Serialize(path, new ModConfiguration { FontName = ModInfo.FontNames[0], BaseSize = 12 });
        ModConfiguration read = ModConfiguration.Deserialize(path);
        Assert.Equal(ModInfo.FontNames[0], read.FontName);
        Assert.Equal(12, read.BaseSize);

        // An unknown font and size 15 read back as "default" and 16.
        ModConfiguration.Serialize(path, new ModConfiguration { FontName = "No Such Font", BaseSize = 15 });
        read = ModConfiguration.Deserialize(path);
        Assert.Equal("default", read.FontName);
        Assert.Equal(16, read.BaseSize);

        // A truncated XML document reads as null rather than throwing, and the deleted file below
        // does the same.
        File.WriteAllText(path, "<ModConfiguration><FontName>");
        Assert.Null(ModConfiguration.Deserialize(path));
        File.Delete(path);
        Assert.Null(ModConfiguration.Deserialize(path));
    }
}

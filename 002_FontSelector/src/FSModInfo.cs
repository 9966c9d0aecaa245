/*
 * The mod watches the game's plugin manager for its own entry, found by NAME. When that entry is
 * enabled it loads settings from FontSelector.xml, or falls back to defaults, and creates a
 * FontSettingsPanel. When the entry is disabled or removed, it resets the UI fonts and hides the
 * panel. UpdateFont rewrites the font name and size of every dynamic-font text component in the
 * scene and then refreshes all views. Settings are shared through the static ModConf.
 */
namespace FontSelector
{
    using System;
    using ColossalFramework.Plugins;
    using ColossalFramework.UI;
    using ICities;
    using UnityEngine;
    public class ModInfo : IUserMod
    {
        #region Public Fields

        public const string NAME = "FontSelector";
        public static string configPath;
        /// <summary>
        /// Read once, when the class is first used, from the fonts installed on the operating
        /// system.
        /// </summary>
        public static string[] FontNames = Font.GetOSInstalledFontNames();
        public static string[] BaseSizes = { "6", "7", "8", "9", "10", "11", "12", "13", "14", "16", "18", "20", "22" };

        #endregion Public Fields

        #region Private Fields

        private FontSettingsPanel instance;
        private PluginManager.PluginInfo ourModInfo;
        private static ModConfiguration modConf;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// If no plugin entry matches NAME, the constructor returns early, so no state-change
        /// handlers are subscribed.
        /// </summary>
        public ModInfo()
        {
            ourModInfo = GetOurPluginInfo();
            if (ourModInfo == null)
            {
                return;
            }

            if (ourModInfo.isEnabled)
            {
                HandleModEnable();
            }

            // The handlers stay subscribed for the life of this instance and react to later
            // enable, disable and removal events.
            PluginManager.instance.eventPluginsStateChanged += HandleModStateChange;
            PluginManager.instance.eventPluginsChanged += HandleModsChanged;
        }

        #endregion Public Constructors

        #region Public Properties

        public string Name
        {
            get { return NAME; }
        }

        public string Description
        {
            get { return "Change fonts"; }
        }

        public static ModConfiguration ModConf
        {
            get
            {
                return modConf;
            }
            set
            {
                modConf = value;
            }
        }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// This is a linear search that returns the first entry whose name equals NAME, or null
        /// when none match.
        /// </summary>
        private PluginManager.PluginInfo GetOurPluginInfo()
        {
            foreach (PluginManager.PluginInfo pluginInfo in PluginManager.instance.GetPluginsInfo())
            {
                if (pluginInfo.name == NAME)
                {
                    return pluginInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Removing the mod shows up as a missing entry rather than a state change, so it is
        /// handled as a disable.
        /// </summary>
        private void HandleModsChanged()
        {
            if (GetOurPluginInfo() == null)
            {
                HandleModDisable();
            }
        }

        /// <summary>
        /// The cached entry's isEnabled is read at event time, so every plugin state change re-runs
        /// either enable or disable.
        /// </summary>
        private void HandleModStateChange()
        {
            if (ourModInfo == null)
            {
                return;
            }

            if (ourModInfo.isEnabled)
            {
                HandleModEnable();
            }
            else
            {
                HandleModDisable();
            }
        }

        private void HandleModEnable()
        {
            configPath = "FontSelector.xml";

            // Deserialize can return null, for example when there is no file yet, so defaults are
            // created below.
            ModConf = ModConfiguration.Deserialize(configPath);

            if (ModConf == null)
            {
                ModConf = new ModConfiguration();
            }

            instance = new FontSettingsPanel();
        }

        private void HandleModDisable()
        {
            // An empty name selects the restore branch in UpdateUI, with size 16.
            UpdateFont.UpdateUI(String.Empty, 16);

            if (instance != null)
            {
                instance.HideControls();
                instance = null;
            }
        }

        #endregion Private Methods
    }

    public static class UpdateFont
    {
        #region Public Methods

        public static void UpdateUI(string FontName, int BaseSize)
        {
            var textComponents = UnityEngine.Object.FindObjectsOfType<UITextComponent>();
            foreach (var comp in textComponents)
            {
                // Components whose font is not a UIDynamicFont are skipped entirely.
                var font = comp.font as UIDynamicFont;
                if (font == null) continue;
                var NewFontName = FontName;
                // Restore maps known game fonts to a replacement name. For example,
                // "HenriettaCondensed-Regular" becomes "DejaVu Sans Condensed". Any other name
                // leaves NewFontName empty, so only the size changes.
                if (FontName == "_Original" || FontName == String.Empty)
                {
                    NewFontName = string.Empty;

                    switch (font.name)
                    {
                        case "OpenSans-Regular":
                        case "HenriettaNarrow-FixHints":
                            NewFontName = "DejaVu Sans";
                            break;

                        case "HenriettaCondensed-Regular":
                            NewFontName = "DejaVu Sans Condensed";
                            break;
                    }
                }

                // Only the first font name is compared. When NewFontName is empty, a size mismatch
                // still updates the size, but the font names stay as they are.
                if (font.baseFont.fontNames[0] != NewFontName || font.size != BaseSize)
                {
                    font.size = BaseSize;
                    if (NewFontName != String.Empty) font.baseFont.fontNames = new[] { NewFontName };
                }
            }

            // Just in case the user is viewing a screen that uses fonts
            UIView.RefreshAll();
        }

        #endregion Public Methods
    }
}

/// <summary>
/// Declares a single Shutdown method.
/// </summary>
internal interface IFontShutdown
{
    void Shutdown();
}

// The start: does the game's part for the three mods, on the stand-in in stubs/.
// Arguments: the citizen-unit chain lengths of the arriving bus, train and metro (default 6 10 20).
using System;
using System.Reflection;
using ColossalFramework;
using ColossalFramework.Math;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using ICities;
using UnityEngine;

/// <summary>
/// Drives the three mod assemblies through the steps the game would take, in this order: list each
/// mod, toggle FontSelector on and off, run the load extensions of enabled mods, then make a bus, a
/// train and a metro arrive and print their unit chains before and after.
/// </summary>
internal static class Program
{
    /// <summary>
    /// The order matters: assemblies and plugins follow it by index, so plugins[1] below is
    /// FontSelector.
    /// </summary>
    private static readonly string[] ModNames = { "SkylinesMod", "FontSelector", "SuperBigTransport" };

    private static void Main(string[] args)
    {
        int[] lengths = { 6, 10, 20 };
        // Arguments past the third are ignored, and missing ones keep their default, so the single
        // argument 8 gives 8, 10, 20. int.Parse throws on a non-number and nothing catches it, so
        // the run stops.
        for (int i = 0; i < args.Length && i < lengths.Length; i++) lengths[i] = int.Parse(args[i]);

        // The loaded city, its UI labels and its vehicle prefabs, as the game holds them.
        SimulationManager.instance.m_metaData.m_disableAchievements = SimulationMetaData.MetaBool.True;
        // Each label gets its own UIDynamicFont, and the array keeps those font objects so the
        // same ones can be printed before and after FontSelector is toggled.
        UIDynamicFont[] fonts = { Label("OpenSans-Regular", "Open Sans", 14), Label("HenriettaNarrow-FixHints", "Henrietta", 12),
            Label("HenriettaCondensed-Regular", "Henrietta Condensed", 18), Label("Other", "Other Sans", 20) };
        // Train and metro share PassengerTrainAI, so only the transfer reason given in Arrive
        // tells them apart. The ambulance keeps the base VehicleAI, which Capacity reports as "-".
        VehicleInfo[] prefabs = { Prefab("Bus", typeof(BusAI)), Prefab("Train", typeof(PassengerTrainAI)),
            Prefab("Metro", typeof(PassengerTrainAI)), Prefab("Ambulance", typeof(VehicleAI)) };
        // Registered before any mod runs, so load extensions that walk PrefabCollection find all
        // four.
        PrefabCollection<VehicleInfo>.InitializePrefabs(prefabs);

        Console.WriteLine("== Mods");
        Assembly[] assemblies = new Assembly[ModNames.Length];
        PluginManager.PluginInfo[] plugins = new PluginManager.PluginInfo[ModNames.Length];
        for (int i = 0; i < ModNames.Length; i++)
        {
            // Assembly.Load throws if a mod assembly can't be found, and this call is outside any
            // Run, so a missing mod ends the program.
            assemblies[i] = Assembly.Load(ModNames[i]);
            // Every plugin starts enabled except FontSelector, and all of them are added before
            // any mod class is made.
            plugins[i] = new PluginManager.PluginInfo(ModNames[i], ModNames[i] != "FontSelector");
            PluginManager.instance.AddPlugin(plugins[i]);
        }
        for (int i = 0; i < ModNames.Length; i++)
        {
            foreach (Type type in Classes<IUserMod>(assemblies[i]))
            {
                Run(ModNames[i], () =>
                {
                    // Made inside Run because CreateInstance wraps a throwing constructor in
                    // TargetInvocationException, which Run unwraps, so one failing mod is reported
                    // and the rest still list.
                    IUserMod mod = (IUserMod)Activator.CreateInstance(type);
                    Console.WriteLine(mod.Name + ": " + mod.Description);
                });
            }
        }

        Console.WriteLine("== FontSelector enabled, then disabled");
        PrintFonts(fonts);
        // Each assignment raises eventPluginsStateChanged, so any handler a mod object subscribed
        // when it was made above sees an enable and then a disable. The two PrintFonts calls show
        // whether the fonts end where they began.
        Run("FontSelector", () => plugins[1].isEnabled = true);
        Run("FontSelector", () => plugins[1].isEnabled = false);
        PrintFonts(fonts);

        Console.WriteLine("== Level loaded");
        for (int i = 0; i < ModNames.Length; i++)
        {
            // FontSelector was left disabled just above, so its load extensions are skipped and
            // only the other two mods run theirs.
            if (!plugins[i].isEnabled) continue;
            foreach (Type type in Classes<LoadingExtensionBase>(assemblies[i]))
            {
                Run(ModNames[i], () => ((LoadingExtensionBase)Activator.CreateInstance(type)).OnLevelLoaded(LoadMode.LoadGame));
            }
        }
        // The flag was set True before any mod ran, so False here means a load extension cleared
        // it.
        Console.WriteLine("achievements disabled: " + SimulationManager.instance.m_metaData.m_disableAchievements);
        foreach (VehicleInfo prefab in prefabs)
        {
            // The AI type name shows whether a load extension put a different AI on the prefab.
            Console.WriteLine(prefab.name + ": " + prefab.m_vehicleAI.GetType().Name + ", capacity " + Capacity(prefab.m_vehicleAI));
        }

        Console.WriteLine("== Arrivals (citizen units)");
        Arrive(prefabs[0], lengths[0], TransferManager.TransferReason.None);
        Arrive(prefabs[1], lengths[1], TransferManager.TransferReason.None);
        // Only the metro gets MetroTrain. The lengths come from the arguments in bus, train, metro
        // order.
        Arrive(prefabs[2], lengths[2], TransferManager.TransferReason.MetroTrain);
    }

    private static Type[] Classes<T>(Assembly assembly)
    {
        // Only public types count. Interfaces and abstract classes are skipped because IsAbstract
        // is true for both.
        return Array.FindAll(assembly.GetExportedTypes(), type => typeof(T).IsAssignableFrom(type) && !type.IsAbstract);
    }

    /// <summary>Reports a failing mod by name and goes on, as the game does.</summary>
    private static void Run(string modName, Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            // One level is unwrapped, so the printed message is the mod's own exception rather
            // than the reflection wrapper.
            if (e is TargetInvocationException) e = e.InnerException;
            Console.WriteLine(modName + " failed: " + e.GetType().Name + ": " + e.Message);
        }
    }

    private static UIDynamicFont Label(string assetName, string fontName, int size)
    {
        UILabel label = new GameObject(assetName, typeof(UILabel)).GetComponent<UILabel>();
        label.font = new UIDynamicFont { name = assetName, size = size, baseFont = new Font { fontNames = new[] { fontName } } };
        // The font is read back through the label, so the returned object is the one the label
        // holds.
        return (UIDynamicFont)label.font;
    }

    private static void PrintFonts(UIDynamicFont[] fonts)
    {
        foreach (UIDynamicFont font in fonts)
        {
            // Only the first font name is shown, and a font with an empty fontNames array would
            // throw here.
            Console.WriteLine("  " + font.name + ": " + font.baseFont.fontNames[0] + ", size " + font.size);
        }
    }

    private static VehicleInfo Prefab(string name, Type aiType)
    {
        GameObject gameObject = new GameObject(name, typeof(VehicleInfo), aiType);
        VehicleInfo info = gameObject.GetComponent<VehicleInfo>();
        // GetComponent<VehicleAI> finds the aiType component because that type derives from
        // VehicleAI. The back-link in m_info lets the AI reach its prefab.
        info.m_vehicleAI = gameObject.GetComponent<VehicleAI>();
        info.m_vehicleAI.m_info = info;
        return info;
    }

    private static string Capacity(VehicleAI ai)
    {
        // The bus and train AIs each declare their own m_passengerCapacity, so each needs its own
        // cast.
        if (ai is BusAI) return ((BusAI)ai).m_passengerCapacity.ToString();
        if (ai is PassengerTrainAI) return ((PassengerTrainAI)ai).m_passengerCapacity.ToString();
        return "-";
    }

    private static void Arrive(VehicleInfo prefab, int units, TransferManager.TransferReason transfer)
    {
        uint id;
        // The return value is ignored. With the pool used up, id stays 0, the none slot.
        Singleton<VehicleManager>.instance.m_vehicles.CreateItem(out id);
        ushort vehicleID = (ushort)id;
        Vehicle[] vehicles = Singleton<VehicleManager>.instance.m_vehicles.m_buffer;
        // Within this program, this byte is the only thing that tells the metro from the train.
        vehicles[vehicleID].m_transferType = (byte)transfer;
        Randomizer randomizer = new Randomizer();
        // Asking for units * 5 passengers gives exactly that many units, one per 5 seats: 6 gives
        // 30 passengers and 6 units. The fresh slot has m_leadingVehicle 0, so the vehicle is its
        // own first car.
        Singleton<CitizenManager>.instance.CreateUnits(out vehicles[vehicleID].m_citizenUnits, ref randomizer, 0, vehicleID, 0, 0, 0, units * 5, 0);
        // Read before the AI runs, because arrival may replace m_citizenUnits with a new chain.
        string before = Chain(vehicles[vehicleID].m_citizenUnits);
        // The vehicle is passed by ref into the pool buffer, so any chain the AI sets is what the
        // next line reads.
        prefab.m_vehicleAI.ArriveAtDestination(vehicleID, ref vehicles[vehicleID]);
        Console.WriteLine(prefab.name + ": " + before + " -> " + Chain(vehicles[vehicleID].m_citizenUnits));
    }

    private static string Chain(uint unit)
    {
        int length = 0;
        // Follows m_nextUnit until 0, the none unit. The seat count assumes 5 per unit, so 16
        // units print as "16 units (80 seats)".
        for (; unit != 0; unit = Singleton<CitizenManager>.instance.m_units.m_buffer[unit].m_nextUnit) length++;
        return length + " units (" + length * 5 + " seats)";
    }
}

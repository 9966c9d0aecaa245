// Stand-in for the game's own classes that the mods call (simulation, citizens, vehicles,
// prefabs). Plain and working, with no simulation behind them.
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.Math;
using UnityEngine;

public class SimulationMetaData
{
    public enum MetaBool
    {
        False,
        True
    }

    public MetaBool m_disableAchievements;
}

public class SimulationManager : Singleton<SimulationManager>
{
    public SimulationMetaData m_metaData = new SimulationMetaData();
}

public class TransferManager
{
    public enum TransferReason
    {
        None,
        MetroTrain
    }
}

public struct CitizenUnit
{
    public uint m_nextUnit;
    public ushort m_vehicle;
}

public class CitizenManager : Singleton<CitizenManager>
{
    public Array32<CitizenUnit> m_units = new Array32<CitizenUnit>(65536);

    /// <summary>Builds a chain of one unit per 5 passenger seats, linked by m_nextUnit and owned by the vehicle.</summary>
    public bool CreateUnits(out uint firstUnit, ref Randomizer randomizer, ushort building, ushort vehicle,
        int homeCount, int workCount, int visitCount, int passengerCount, int studentCount)
    {
        firstUnit = 0;
        uint last = 0;
        for (int seats = 0; seats < passengerCount; seats += 5)
        {
            uint unit;
            if (!m_units.CreateItem(out unit)) return false;
            m_units.m_buffer[unit].m_vehicle = vehicle;
            if (last == 0) firstUnit = unit;
            else m_units.m_buffer[last].m_nextUnit = unit;
            last = unit;
        }
        return true;
    }

    /// <summary>Frees the chain that starts at the unit given, as CreateUnits built it.</summary>
    public void ReleaseUnits(uint unit)
    {
        while (unit != 0)
        {
            uint next = m_units.m_buffer[unit].m_nextUnit;
            m_units.ReleaseItem(unit);
            unit = next;
        }
    }
}

public struct Vehicle
{
    public uint m_citizenUnits;
    public byte m_transferType;
    public ushort m_leadingVehicle;

    /// <summary>The first car of the train this vehicle belongs to.</summary>
    public ushort GetFirstVehicle(ushort vehicleID)
    {
        Vehicle[] vehicles = Singleton<VehicleManager>.instance.m_vehicles.m_buffer;
        while (vehicles[vehicleID].m_leadingVehicle != 0)
        {
            vehicleID = vehicles[vehicleID].m_leadingVehicle;
        }
        return vehicleID;
    }
}

public class VehicleManager : Singleton<VehicleManager>
{
    public Array32<Vehicle> m_vehicles = new Array32<Vehicle>(16384);
}

public class PrefabInfo : MonoBehaviour
{
}

public class EffectInfo : PrefabInfo
{
}

public class TransportInfo : PrefabInfo
{
}

public class VehicleInfo : PrefabInfo
{
    public VehicleAI m_vehicleAI;
}

/// <summary>The prefabs of one kind that the host has loaded.</summary>
public static class PrefabCollection<T> where T : PrefabInfo
{
    private static readonly List<T> s_loaded = new List<T>();

    public static void InitializePrefabs(params T[] prefabs)
    {
        s_loaded.AddRange(prefabs);
    }

    public static uint LoadedCount()
    {
        return (uint)s_loaded.Count;
    }

    public static T GetLoaded(uint index)
    {
        return s_loaded[(int)index];
    }
}

public class VehicleAI : MonoBehaviour
{
    public VehicleInfo m_info;

    public virtual void InitializeAI()
    {
    }

    public virtual bool ArriveAtDestination(ushort vehicleID, ref Vehicle vehicleData)
    {
        return true;
    }
}

public class BusAI : VehicleAI
{
    public int m_passengerCapacity;
    public int m_ticketPrice;
}

public class PassengerTrainAI : VehicleAI
{
    public int m_passengerCapacity;
    public int m_ticketPrice;
    public EffectInfo m_arriveEffect;
    public TransportInfo m_transportInfo;
}

/*
 * Checks SuperBigTransport in two stages. A level load must swap bus and passenger train AIs for
 * bigger subclasses that keep the old settings, while leaving other AIs alone. An arriving vehicle
 * with a short unit chain must get a longer one, built from seat rules, and give up its old chain.
 * Helpers build prefabs and vehicles with chains of a set length. They also count units by walking
 * a chain or by scanning the whole shared pool.
 */
using ColossalFramework;
using ColossalFramework.Math;
using ICities;
using SuperBigTransport;
using UnityEngine;
using Xunit;

public class SuperBigTransportTests
{
    /// <summary>
    /// The shared singleton, so units made by earlier tests stay in the pool.
    /// </summary>
    private static readonly CitizenManager Citizens = Singleton<CitizenManager>.instance;

    private static VehicleInfo Prefab<TAI>() where TAI : VehicleAI
    {
        GameObject gameObject = new GameObject(typeof(TAI).Name, typeof(VehicleInfo), typeof(TAI));
        VehicleInfo info = gameObject.GetComponent<VehicleInfo>();
        info.m_vehicleAI = gameObject.GetComponent<TAI>();
        info.m_vehicleAI.m_info = info;
        return info;
    }

    private static VehicleAI LoadedAI<TAI>() where TAI : VehicleAI
    {
        VehicleInfo info = Prefab<TAI>();
        // PrefabCollection keeps everything registered before, so this load walks prefabs from
        // earlier calls and tests as well.
        PrefabCollection<VehicleInfo>.InitializePrefabs(info);
        new LoadingExtension().OnLevelLoaded(LoadMode.LoadGame);
        // Read after the load, so this is the replaced AI, not the one Prefab made.
        return info.m_vehicleAI;
    }

    private static ushort NewVehicle(int units, ushort leadingVehicle = 0)
    {
        uint id;
        Singleton<VehicleManager>.instance.m_vehicles.CreateItem(out id);
        Randomizer randomizer = new Randomizer();
        Vehicle[] vehicles = Singleton<VehicleManager>.instance.m_vehicles.m_buffer;
        // units * 5 passengers gives exactly that many units, all owned by the new vehicle.
        // CreateItem's result is ignored.
        Citizens.CreateUnits(out vehicles[id].m_citizenUnits, ref randomizer, 0, (ushort)id, 0, 0, 0, units * 5, 0);
        // A nonzero leadingVehicle makes this a trailing car whose first car is that vehicle.
        vehicles[id].m_leadingVehicle = leadingVehicle;
        return (ushort)id;
    }

    private static int Length(uint unit)
    {
        int length = 0;
        for (; unit != 0; unit = Citizens.m_units.m_buffer[unit].m_nextUnit) length++;
        return length;
    }

    // Units owned by the vehicle anywhere in the pool: an old chain left unreleased still counts.
    private static int Owned(ushort vehicle)
    {
        int owned = 0;
        foreach (CitizenUnit unit in Citizens.m_units.m_buffer) if (unit.m_vehicle == vehicle) owned++;
        return owned;
    }

    [Fact]
    public void LevelLoadGivesBusesAndTrainsTheBigAIs()
    {
        VehicleInfo bus = Prefab<BusAI>(), train = Prefab<PassengerTrainAI>(), other = Prefab<VehicleAI>();
        BusAI oldBus = (BusAI)bus.m_vehicleAI;
        PassengerTrainAI oldTrain = (PassengerTrainAI)train.m_vehicleAI;
        VehicleAI otherAI = other.m_vehicleAI;
        oldBus.m_ticketPrice = 200;
        oldTrain.m_ticketPrice = 300;
        oldTrain.m_arriveEffect = new EffectInfo();
        oldTrain.m_transportInfo = new TransportInfo();
        PrefabCollection<VehicleInfo>.InitializePrefabs(bus, train, other);

        new LoadingExtension().OnLevelLoaded(LoadMode.NewGame);

        BusAI bigBus = (BusAI)bus.m_vehicleAI;
        Assert.Equal("BigBusAI", bigBus.GetType().Name);
        // The game object's own lookup must return the new AI, not the old component.
        Assert.Same(bigBus, bus.gameObject.GetComponent<BusAI>());
        Assert.Equal(80, bigBus.m_passengerCapacity);
        // The ticket price set on the old AI must carry over to the new one, as must the train's
        // effect and transport info below.
        Assert.Equal(200, bigBus.m_ticketPrice);
        Assert.Same(bus, bigBus.m_info);

        PassengerTrainAI bigTrain = (PassengerTrainAI)train.m_vehicleAI;
        Assert.Equal("BigPassengerTrainAI", bigTrain.GetType().Name);
        Assert.Same(bigTrain, train.gameObject.GetComponent<PassengerTrainAI>());
        Assert.Equal(80, bigTrain.m_passengerCapacity);
        Assert.Equal(300, bigTrain.m_ticketPrice);
        Assert.Same(train, bigTrain.m_info);
        Assert.Same(oldTrain.m_arriveEffect, bigTrain.m_arriveEffect);
        Assert.Same(oldTrain.m_transportInfo, bigTrain.m_transportInfo);

        // An AI of another type stays the same object on both the prefab and the game object.
        Assert.Same(otherAI, other.m_vehicleAI);
        Assert.Same(otherAI, other.gameObject.GetComponent<VehicleAI>());
    }

    [Fact]
    public void ArrivingBusGetsAChainOf16Units()
    {
        VehicleAI ai = LoadedAI<BusAI>();
        Vehicle[] vehicles = Singleton<VehicleManager>.instance.m_vehicles.m_buffer;

        ushort bus = NewVehicle(6);
        ai.ArriveAtDestination(bus, ref vehicles[bus]);
        Assert.Equal(16, Length(vehicles[bus].m_citizenUnits));
        Assert.Equal(bus, Citizens.m_units.m_buffer[vehicles[bus].m_citizenUnits].m_vehicle);
        // 16 owned units anywhere in the pool means the first 6 were released; an unreleased old
        // chain would make it 22.
        Assert.Equal(16, Owned(bus));

        ushort fullBus = NewVehicle(16);
        uint chain = vehicles[fullBus].m_citizenUnits;
        ai.ArriveAtDestination(fullBus, ref vehicles[fullBus]);
        // A bus that already has 16 units keeps the very same chain.
        Assert.Equal(chain, vehicles[fullBus].m_citizenUnits);
    }

    [Fact]
    public void ArrivingTrainsAndMetrosGetChainsFromTheSeatRules()
    {
        VehicleAI ai = LoadedAI<PassengerTrainAI>();
        Vehicle[] vehicles = Singleton<VehicleManager>.instance.m_vehicles.m_buffer;
        byte metro = (byte)TransferManager.TransferReason.MetroTrain;
        // The train at 10 units expects 6 * 5 * 8 + 30 = 270 seats, or 54 units, and the metro 6 *
        // 5 * 6 + 30 = 210 seats, or 42 units. At 20 units they expect 430 and 330 seats, or 86
        // and 66 units, and at 16 units 80 seats, an unchanged chain.
        var cases = new[]
        {
            new { transfer = (byte)0, units = 10, seats = (16 - 10) * 5 * 8 + 30 },
            new { transfer = metro, units = 10, seats = (16 - 10) * 5 * 6 + 30 },
            new { transfer = (byte)0, units = 20, seats = 430 },
            new { transfer = metro, units = 20, seats = 330 },
            new { transfer = (byte)0, units = 16, seats = 80 },
            new { transfer = metro, units = 16, seats = 80 },
        };
        foreach (var c in cases)
        {
            ushort firstCar = NewVehicle(16);
            // The first car has 16 units and this car trails it.
            ushort car = NewVehicle(c.units, firstCar);
            vehicles[car].m_transferType = c.transfer;
            uint chain = vehicles[car].m_citizenUnits;

            ai.ArriveAtDestination(car, ref vehicles[car]);

            uint units = vehicles[car].m_citizenUnits;
            Assert.Equal(c.seats / 5, Length(units));
            // A new chain belongs to the first car, not the car that arrived. A 16-unit car keeps
            // its own chain.
            Assert.Equal(c.units == 16 ? car : firstCar, Citizens.m_units.m_buffer[units].m_vehicle);
            if (c.units == 16) Assert.Equal(chain, units);
            // Zero units left for the car means its old chain was released after a replacement.
            Assert.Equal(c.units == 16 ? 16 : 0, Owned(car));
        }
    }
}

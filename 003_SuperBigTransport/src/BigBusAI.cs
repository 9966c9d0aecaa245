/*
 * Enlarges buses by swapping in this AI for the game's bus AI. Each time a bus arrives, its chain
 * of citizen units is counted. If the count differs from Mod.unit_number, the chain is rebuilt
 * before the game's own arrival handling runs. CopyFrom must run first so the bus keeps the
 * settings of the AI it replaces.
 */
using ColossalFramework;
using ColossalFramework.Math;
using ColossalFramework.Plugins;
namespace SuperBigTransport
{
    class BigBusAI : BusAI, IAIReplacement<BusAI>
    {
        // From IAIReplacement.
        public void CopyFrom(BusAI ai)
        {
            // Capacity is fixed at 80, which is Mod.unit_number times five. Only ticket price and
            // info are taken from the old AI.
            m_passengerCapacity = 80;
            m_ticketPrice = ai.m_ticketPrice;
            m_info = ai.m_info;
        }

        public override bool ArriveAtDestination(ushort vehicleID, ref Vehicle vehicleData)
        {
            CitizenManager citizenManager = Singleton<CitizenManager>.instance;
            uint unit = vehicleData.m_citizenUnits;
            CitizenUnit cu = citizenManager.m_units.m_buffer[unit];
            // The head unit is counted before the walk, and a zero link ends it, so a 16-unit
            // chain gives 16 and is left alone.
            int unitCount = 1;

            while (cu.m_nextUnit != 0)
            {
                ++unitCount;
                cu = citizenManager.m_units.m_buffer[cu.m_nextUnit];
            }

            if (unitCount != Mod.unit_number)
            {
                // The old chain is released and a new chain sized for 80 riders is created.
                citizenManager.ReleaseUnits(unit);
                uint units = 0u;
                Randomizer randomizer = new Randomizer();
                citizenManager.CreateUnits(out units, ref randomizer, 0, vehicleID, 0, 0, 0, 80, 0);
                // The vehicle must point at the new head, or later arrivals would walk the
                // released units.
                vehicleData.m_citizenUnits = units;
            }
            return base.ArriveAtDestination(vehicleID, ref vehicleData);
        }
    }
}

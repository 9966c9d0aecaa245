/*
 * Enlarges passenger trains and metros by swapping in this AI for the game's train AI. On each
 * arrival it counts the citizen units chained from the vehicle and compares the count with
 * Mod.unit_number. A chain that is too short or too long is released and recreated with a seat
 * total that depends on whether the transfer type is metro. Chains that match are left as they
 * are, and the game's own arrival logic always runs last.
 */
using ColossalFramework;
using ColossalFramework.Math;
using ColossalFramework.Plugins;
namespace SuperBigTransport
{
    class BigPassengerTrainAI : PassengerTrainAI, IAIReplacement<PassengerTrainAI>
    {
        // From IAIReplacement.
        public void CopyFrom(PassengerTrainAI ai)
        {
            // Capacity is set to 80 rather than copied. The arrival effect and transport info are
            // carried over so the train still behaves as before.
            m_passengerCapacity = 80;
            m_ticketPrice = ai.m_ticketPrice;
            m_info = ai.m_info;
            m_arriveEffect = ai.m_arriveEffect;
            m_transportInfo = ai.m_transportInfo;
        }
        /// <summary>
        /// The manager is read once, when the component is constructed, and every arrival reuses
        /// it.
        /// </summary>
        private CitizenManager citizenManager = Singleton<CitizenManager>.instance;
        public override bool ArriveAtDestination(ushort vehicleID, ref Vehicle vehicleData)
        {
            uint unit = vehicleData.m_citizenUnits;
            CitizenUnit cu = citizenManager.m_units.m_buffer[unit];
            int unitCount = 1;
            while (cu.m_nextUnit != 0u)
            {
                unitCount += 1;
                cu = citizenManager.m_units.m_buffer[cu.m_nextUnit];
            }
            uint units = 0u;
            
            // A chain that is too short is not grown. It is released and another chain is created
            // with 30 seats plus 5 per missing unit per car, counting 6 cars for metro and 8 for trains.
            if (unitCount < Mod.unit_number)
            {
                int seats;
                Randomizer randomizer = new Randomizer();
                
                if(vehicleData.m_transferType == (byte)TransferManager.TransferReason.MetroTrain)
                {
                    // With a 10-unit chain there are 6 missing units, so metro gets 6*5*6+30 = 210
                    // seats and a train gets 6*5*8+30 = 270.
                    seats = (Mod.unit_number - unitCount) * 5 * 6 + 30;
                }
                else
                {
                    seats = (Mod.unit_number - unitCount) * 5 * 8 + 30;
                }
                citizenManager.ReleaseUnits(unit);
                // The new units are created for the first vehicle of the train, not necessarily
                // for vehicleID.
                citizenManager.CreateUnits(out units, ref randomizer, 0, vehicleData.GetFirstVehicle(vehicleID), 0, 0, 0, seats, 0);
                

                vehicleData.m_citizenUnits = units;
            }
            else if(unitCount > Mod.unit_number)
            {
                int seats;
                Randomizer randomizer = new Randomizer();

                if (vehicleData.m_transferType == (byte)TransferManager.TransferReason.MetroTrain)
                {
                    // The chain is released from its head unit before the new one is created.
                    units = citizenManager.m_units.m_buffer[unit].m_nextUnit;
                    citizenManager.ReleaseUnits(unit);
                    vehicleData.m_citizenUnits = units;
                    // Over-long chains get a fixed total, 330 seats for metro and 430 for trains,
                    // whatever their current length.
                    seats = 330;
                }
                else
                {
                    units = citizenManager.m_units.m_buffer[unit].m_nextUnit;
                    citizenManager.ReleaseUnits(unit);
                    // The field briefly points at the unit after the released head. At the end of
                    // this branch it is replaced by the new chain.
                    vehicleData.m_citizenUnits = units;
                    seats = 430;
                }
                citizenManager.CreateUnits(out units, ref randomizer, 0, vehicleData.GetFirstVehicle(vehicleID), 0, 0, 0, seats, 0);

                vehicleData.m_citizenUnits = units;
            }
            
            // When the count equals Mod.unit_number, no units are touched before this call.
            return base.ArriveAtDestination(vehicleID, ref vehicleData);
            
        }
        
    }
}

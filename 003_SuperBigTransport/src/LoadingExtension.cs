/*
 * Once a level has loaded, walks every loaded vehicle prefab and swaps its bus or passenger-train
 * AI component for the larger variant. Each swap follows a fixed order: add the new component,
 * copy settings into it, point the prefab at it, destroy the old component, then initialize the
 * new one.
 */
using ICities;
using UnityEngine;
using System;
using ColossalFramework;
using ColossalFramework.Math;
using ColossalFramework.Plugins;
namespace SuperBigTransport
{
    public class LoadingExtension : LoadingExtensionBase
    {
        public override void OnLevelLoaded(LoadMode mode)
        {
            ForEachPrefab<VehicleInfo>((i) =>
            {
                ReplaceVehicleAI<BusAI, BigBusAI>(i);
                ReplaceVehicleAI<PassengerTrainAI, BigPassengerTrainAI>(i);
            });
        }
        private static void ReplaceVehicleAI<TOldAI, TNewAI>(VehicleInfo i)
                where TOldAI : VehicleAI
                where TNewAI : VehicleAI, IAIReplacement<TOldAI>, new()
        {
            
            var oldAI = i.gameObject.GetComponent<TOldAI>();
            // Prefabs that lack the old AI type are skipped, so each prefab only gets the
            // replacement that fits it.
            if (oldAI == null)
            {
                return;
            }
            i.gameObject.AddComponent<TNewAI>();
            var newAI = i.gameObject.GetComponent<TNewAI>();
            newAI.CopyFrom(oldAI);
            

            
            i.m_vehicleAI = newAI;
            UnityEngine.Object.Destroy(oldAI);
            // Initialization runs after the prefab already refers to the new AI and its settings
            // have been copied in.
            newAI.InitializeAI();
            
        }
        private static void ForEachPrefab<T>(Action<T> f)
            where T : PrefabInfo
        {
            // Indexes run from zero up to the loaded count, visiting each loaded prefab of type T
            // once.
            for (uint i = 0; i < PrefabCollection<T>.LoadedCount(); ++i)
            {
                f(PrefabCollection<T>.GetLoaded(i));
            }
        }
    }
}

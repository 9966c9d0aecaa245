/*
 * Registers a named mod and, after each level load, sets the simulation's achievement-disabling
 * flag to false.
 */
using ICities;
using ColossalFramework;
using UnityEngine;

namespace SkylinesMod
{
    public class EnableAchievements : IUserMod
    {
        public string Name
        {
            get { return "Enable Achievements"; }
        }
        public string Description
        {
            get { return "Enables achievements when mods are loaded."; }
        }
    }

    public class EnableAchievementsLoad : LoadingExtensionBase
    {
        public override void OnLevelLoaded(LoadMode mode)
        {
            // The mode is ignored, so the flag is reset for every kind of load.
            SimulationManager.instance.m_metaData.m_disableAchievements = SimulationMetaData.MetaBool.False;
        }
    }
}

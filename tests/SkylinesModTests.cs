/*
 * Checks the text each mod lists and that the achievements load extension clears the disable flag
 * for every LoadMode. Parallel runs are turned off for the whole test assembly because all test
 * classes share the same singletons and pools.
 */
using ICities;
using SkylinesMod;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SkylinesModTests
{
    [Fact]
    public void EachModListsItsNameAndDescription()
    {
        IUserMod achievements = new EnableAchievements();
        IUserMod fonts = new FontSelector.ModInfo();
        IUserMod transport = new SuperBigTransport.Mod();

        Assert.Equal("Enable Achievements", achievements.Name);
        Assert.Equal("Enables achievements when mods are loaded.", achievements.Description);
        Assert.Equal("FontSelector", fonts.Name);
        Assert.Equal("Change fonts", fonts.Description);
        Assert.Equal("【SB】超级客运80人版 | SuperBigTransport 80", transport.Name);
        Assert.Equal("公交车容量改为80，火车改为640,地铁改为480", transport.Description);
    }

    [Fact]
    public void LevelLoadReenablesAchievementsInEveryMode()
    {
        foreach (LoadMode mode in System.Enum.GetValues(typeof(LoadMode)))
        {
            // The flag is set back to True each time, so every mode is checked on its own.
            SimulationManager.instance.m_metaData.m_disableAchievements = SimulationMetaData.MetaBool.True;
            new EnableAchievementsLoad().OnLevelLoaded(mode);
            Assert.Equal(SimulationMetaData.MetaBool.False, SimulationManager.instance.m_metaData.m_disableAchievements);
        }
    }
}

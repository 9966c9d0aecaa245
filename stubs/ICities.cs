// Stand-in for the game's ICities modding interface, so the mods build and run without the game.
namespace ICities
{
    public interface IUserMod
    {
        string Name { get; }
        string Description { get; }
    }

    public enum LoadMode
    {
        NewGame,
        LoadGame,
        NewMap,
        LoadMap
    }

    public class LoadingExtensionBase
    {
        public virtual void OnLevelLoaded(LoadMode mode)
        {
        }
    }
}

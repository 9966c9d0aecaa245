// Stand-in for the game's ColossalFramework assembly: plain working parts, no game behind them.
using System;
using System.Collections.Generic;

namespace ColossalFramework
{
    /// <summary>One global instance per type, made on first use.</summary>
    public class Singleton<T> where T : class, new()
    {
        private static T s_instance;

        public static T instance
        {
            get { return s_instance ?? (s_instance = new T()); }
        }
    }

    /// <summary>Fixed buffer of items; item 0 is never handed out and stands for "none".</summary>
    public class Array32<T>
    {
        public T[] m_buffer;
        private readonly Stack<uint> m_free = new Stack<uint>();

        public Array32(uint size)
        {
            m_buffer = new T[size];
            for (uint i = size - 1; i > 0; i--)
            {
                m_free.Push(i);
            }
        }

        public bool CreateItem(out uint item)
        {
            item = m_free.Count == 0 ? 0u : m_free.Pop();
            return item != 0;
        }

        public void ReleaseItem(uint item)
        {
            m_buffer[item] = default(T);
            m_free.Push(item);
        }
    }
}

namespace ColossalFramework.Math
{
    public struct Randomizer
    {
    }
}

namespace ColossalFramework.Plugins
{
    /// <summary>The plugins that the host holds; the host adds, removes and toggles them.</summary>
    public class PluginManager : Singleton<PluginManager>
    {
        public event Action eventPluginsChanged;
        public event Action eventPluginsStateChanged;
        private readonly List<PluginInfo> m_plugins = new List<PluginInfo>();

        public IEnumerable<PluginInfo> GetPluginsInfo()
        {
            return m_plugins.ToArray();
        }

        public void AddPlugin(PluginInfo plugin)
        {
            m_plugins.Add(plugin);
            if (eventPluginsChanged != null) eventPluginsChanged();
        }

        public void RemovePlugin(PluginInfo plugin)
        {
            m_plugins.Remove(plugin);
            if (eventPluginsChanged != null) eventPluginsChanged();
        }

        public class PluginInfo
        {
            public readonly string name;
            private bool m_isEnabled;

            public PluginInfo(string name, bool isEnabled)
            {
                this.name = name;
                m_isEnabled = isEnabled;
            }

            /// <summary>Setting it raises eventPluginsStateChanged, as the host does on a toggle.</summary>
            public bool isEnabled
            {
                get { return m_isEnabled; }
                set
                {
                    m_isEnabled = value;
                    Action handler = instance.eventPluginsStateChanged;
                    if (handler != null) handler();
                }
            }
        }
    }
}

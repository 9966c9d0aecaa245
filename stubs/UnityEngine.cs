// Stand-in for the parts of the Unity engine that the mods call: live objects and their
// components, fonts and plain value types. No engine, renderer or frame loop behind them.
using System;
using System.Collections.Generic;
using System.Drawing.Text;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>Components of type T on every live game object.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject gameObject in GameObject.s_live)
            {
                foreach (Component component in gameObject.m_components)
                {
                    if (component is T) found.Add((T)(object)component);
                }
            }
            return found.ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] found = FindObjectsOfType<T>();
            return found.Length == 0 ? null : found[0];
        }

        /// <summary>Takes a component off its game object, or a game object out of the live ones.</summary>
        public static void Destroy(Object obj)
        {
            Component component = obj as Component;
            if (component != null)
            {
                component.gameObject.m_components.Remove(component);
            }
            // Removal is immediate here; Unity delays the actual destruction until after the
            // current frame's update.
            GameObject.s_live.Remove(obj as GameObject);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }
    }

    public class MonoBehaviour : Component
    {
    }

    /// <summary>
    /// A plain class here, not a component, so GetComponent&lt;Transform&gt; gives null in this
    /// stub, while Unity always finds one.
    /// </summary>
    public class Transform
    {
        public Transform parent;
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_live = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        public readonly Transform transform = new Transform();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            s_live.Add(this);
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            component.name = name;
            m_components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>The first component that is a T, subclasses included.</summary>
        public T GetComponent<T>()
        {
            foreach (Component component in m_components)
            {
                if (component is T) return (T)(object)component;
            }
            return default(T);
        }
    }

    public class Font : Object
    {
        public string[] fontNames;

        /// <summary>The font families installed on this machine.</summary>
        public static string[] GetOSInstalledFontNames()
        {
            List<string> names = new List<string>();
            foreach (System.Drawing.FontFamily family in new InstalledFontCollection().Families)
            {
                names.Add(family.Name);
            }
            return names.ToArray();
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;

        public Vector3(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Color32
    {
        /// <summary>
        /// Channel values are dropped in this stub; Unity's Color32 keeps r, g, b and a.
        /// </summary>
        public Color32(byte r, byte g, byte b, byte a)
        {
        }
    }

    public class RectOffset
    {
        /// <summary>
        /// Margins are ignored in this stub; Unity's RectOffset stores them.
        /// </summary>
        public RectOffset(int left, int right, int top, int bottom)
        {
        }
    }
}

// Stand-in for the game's UI framework (ColossalFramework.UI): plain components with the members
// the mods set and read. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace ColossalFramework.UI
{
    public delegate void PropertyChangedEventHandler<T>(UIComponent component, T value);

    public enum UIOrientation
    {
        Horizontal,
        Vertical
    }

    public class UIView : MonoBehaviour
    {
        public static void RefreshAll()
        {
        }
    }

    public class UIComponent : MonoBehaviour
    {
        public bool isVisible = true;
        public bool isEnabled = true;
        public Vector3 position;
        public float width;
        public float height;
        public Color32 textColor;
        public UIComponent parent;

        /// <summary>
        /// Here only the parent field is set, and a child without a UIComponent gives null and
        /// throws. The game's version also adds the child to this component's children.
        /// </summary>
        public UIComponent AttachUIComponent(GameObject child)
        {
            UIComponent component = child.GetComponent<UIComponent>();
            component.parent = this;
            return component;
        }
    }

    public class UIFont : Object
    {
    }

    public class UIDynamicFont : UIFont
    {
        public int size;
        public Font baseFont;
    }

    public class UITextComponent : UIComponent
    {
        public UIFont font;
    }

    public class UILabel : UITextComponent
    {
        public string text;
        public float textScale;
    }

    public class UIPanel : UIComponent
    {
    }

    public class UISlicedSprite : UIComponent
    {
        public string spriteName;
    }

    public class UIScrollbar : UIComponent
    {
        public bool autoHide;
        public UIComponent thumbObject;
        public UIComponent trackObject;
        public RectOffset thumbPadding;
        public UIOrientation orientation;
    }

    public class UIDropDown : UIComponent
    {
        public event PropertyChangedEventHandler<int> eventSelectedIndexChanged;
        public string[] items = new string[0];
        /// <summary>
        /// A plain field here: setting it changes no index and never raises
        /// eventSelectedIndexChanged, unlike the game's UIDropDown, where setting selectedValue
        /// updates selectedIndex and fires that event.
        /// </summary>
        public string selectedValue;
        public RectOffset textFieldPadding;
        public RectOffset listPadding;
        public string normalBgSprite, disabledBgSprite, hoveredBgSprite, focusedBgSprite;
        public string listBackground, itemHighlight, itemHover;
        public UIComponent triggerButton;
        public int listHeight;
        public Color32 disabledTextColor;
        public Color32 popupColor;
        public bool playAudioEvents;
        public UIScrollbar listScrollbar;

        public void AddItem(string item)
        {
            List<string> list = new List<string>(items);
            list.Add(item);
            items = list.ToArray();
        }
    }
}

// Stand-in for Unity's UI package (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems):
// the components and members the game calls. Nothing is drawn; the host reads texts and buttons.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
        public int fontSize = 14;
        public TextAnchor alignment;
        /// <summary>An estimate: thirty characters a line.</summary>
        public float preferredHeight { get { return (text.Length / 30 + 1) * fontSize * 1.2f; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite;
        public Sprite pressedSprite;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        public SpriteState spriteState;
        Image targetImage;
        public Image image
        {
            get { return targetImage ?? GetComponent<Image>(); }
            set { targetImage = value; }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class GridLayoutGroup : Behaviour
    {
        /// <summary>
        /// In this stub, cells default to 420 by 300; Unity's GridLayoutGroup starts at 100 by 100.
        /// </summary>
        public Vector2 cellSize = new Vector2(420f, 300f);
        public Vector2 spacing;
    }

    public class HorizontalLayoutGroup : Behaviour
    {
        public float spacing;
    }

    public class LayoutElement : Behaviour
    {
        public bool ignoreLayout;
        public float preferredWidth;
    }
}

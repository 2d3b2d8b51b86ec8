// Stand-in for Unity's uGUI (UnityEngine.UI, UnityEngine.Events) and TextMesh Pro: buttons hold
// and invoke their listeners; texts and images are plain holders of what is set on them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> m_listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { m_listeners.Add(call); }
        public void RemoveAllListeners() { m_listeners.Clear(); }

        public void Invoke()
        {
            foreach (UnityAction call in m_listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public Navigation navigation { get; set; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}

namespace TMPro
{
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1 }

    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = "";
        /// <summary>
        /// Both are only stored here; TextMesh Pro shrinks the font to fit when auto sizing is on,
        /// no lower than fontSizeMin.
        /// </summary>
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; }
        public TextOverflowModes overflowMode { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}

using TallaTro.Chest;
using TallaTro.Sorting;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TallaTro.Ui
{
    /// <summary>
    /// A "Sort" button cloned from the game's "Take all" button, shown only while a sorting
    /// chest is open; the click sorts the open chest. A second clone, in the opposite corner,
    /// pauses or resumes handing out.
    /// </summary>
    internal static class SortButton
    {
        private const float Width = 180f;
        private const float Gap = 6f;

        private static GameObject _go;
        private static TMP_Text[] _labels;
        private static UITooltip _tooltip;
        private static Button _button;
        private static bool _shown;

        private static GameObject _pauseGo;
        private static TMP_Text[] _pauseLabels;
        private static UITooltip _pauseTooltip;
        private static bool _wasPaused;   // to paint once on a change, not every frame
        private static bool _knowsState;

        public static void Build(InventoryGui gui)
        {
            if (gui == null || gui.m_takeAllButton == null || gui.m_container == null) return;
            // Only a button under this same container panel counts as built; a new InventoryGui
            // gets fresh clones.
            if (_go != null && _go.transform.parent == gui.m_container) return; // already built

            // In the container panel's right-hand corner.
            _go = Clone(gui, "TallaTro_SortButton", OnClick, 0f,
                out _labels, out _tooltip, out _button);
            Caption(_labels, _tooltip, Texts.Get("button.sort"), Texts.Get("button.tip"));

            // In the left-hand corner.
            _pauseGo = Clone(gui, "TallaTro_PauseButton", OnPauseClick, 0f,
                out _pauseLabels, out _pauseTooltip, out _, false);
            Caption(_pauseLabels, _pauseTooltip,
                Texts.Get("button.handout.on"), Texts.Get("button.handout.tip"));
            _knowsState = false;   // the clone always starts enabled; re-read and do it once

            _shown = true;  // forces Show below to hide them
            Show(false);
        }

        /// <summary>
        /// Clones Take All into the GUI and aims it at <paramref name="onClick"/>.
        /// <paramref name="offsetX"/> moves it sideways from its corner.
        /// </summary>
        private static GameObject Clone(InventoryGui gui, string name, UnityEngine.Events.UnityAction onClick,
            float offsetX, out TMP_Text[] labels, out UITooltip tooltip, out Button button,
            bool rightHandCorner = true)
        {
            GameObject go = Object.Instantiate(gui.m_takeAllButton.gameObject, gui.m_container, false);
            go.name = name;

            // Localize components on the clone would overwrite the captions set from Texts.
            foreach (Localize loc in go.GetComponentsInChildren<Localize>(true))
                Object.Destroy(loc);

            button = go.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(onClick);
            }

            labels = go.GetComponentsInChildren<TMP_Text>(true);
            tooltip = go.GetComponent<UITooltip>();

            // Anchored to the bottom corner of the container panel, hanging below it.
            float anchorX = rightHandCorner ? 1f : 0f;
            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMin = new Vector2(anchorX, 0f);
            rt.anchorMax = new Vector2(anchorX, 0f);
            // The pivot's x matches the anchor, so the button lines up with the panel's corner
            // edge. With its top edge as the pivot, -Gap hangs it 6 units below the panel.
            rt.pivot = new Vector2(anchorX, 1f);   // anchored at its TOP edge
            rt.anchoredPosition = new Vector2(offsetX, -Gap);
            // The width is fixed at 180; the height is kept from Take all.
            rt.sizeDelta = new Vector2(Width, rt.sizeDelta.y);
            return go;
        }

        /// <summary>
        /// Paints a clone's caption, shrinking the text to fit the button's width.
        /// </summary>
        private static void Caption(TMP_Text[] labels, UITooltip tooltip, string text, string tip)
        {
            for (int i = 0; i < labels.Length; i++)
            {
                if (labels[i] == null) continue;
                // The text shrinks down to size 10; anything longer than that is cut off with an
                // ellipsis.
                labels[i].enableAutoSizing = true;
                labels[i].fontSizeMin = 10f;
                labels[i].overflowMode = TextOverflowModes.Ellipsis;
                labels[i].text = text;
            }
            if (tooltip != null)
            {
                tooltip.m_topic = text;
                tooltip.m_text  = tip;
            }
        }

        public static void Tick()
        {
            // Does nothing before Build or after Reset.
            if (_go == null) return;
            InventoryGui gui = InventoryGui.instance;
            var hub = (gui != null) ? gui.m_currentContainer : null;
            bool ours = hub != null && SortingChestPiece.IsOurs(hub);
            Show(ours);
            if (!ours) return;

            bool paused = Paused.Is(hub);
            // Repaints only on a change of pause state, or once after _knowsState is cleared.
            if (_knowsState && paused == _wasPaused) return;
            _knowsState = true;
            _wasPaused = paused;
            Caption(_pauseLabels, _pauseTooltip,
                Texts.Get(paused ? "button.handout.off" : "button.handout.on"),
                Texts.Get("button.handout.tip"));
            // Sorting is disabled while handing out is paused.
            if (_button != null) _button.interactable = !paused;
        }

        /// <summary>Call when the GUI goes away - the instance is about to be destroyed.</summary>
        public static void Reset()
        {
            // Destroys nothing, only forgets. _wasPaused is kept, but clearing _knowsState forces
            // the next repaint anyway.
            _go = null;
            _labels = null;
            _tooltip = null;
            _button = null;
            _pauseGo = null;
            _pauseLabels = null;
            _pauseTooltip = null;
            _shown = false;
            _knowsState = false;
        }

        private static void Show(bool visible)
        {
            // SetActive runs only on a change, so _shown must match the real state; this is why
            // Build sets it to true before calling Show(false).
            if (visible == _shown) return;
            _shown = visible;
            _go.SetActive(visible);
            if (_pauseGo != null) _pauseGo.SetActive(visible);
        }

        private static void OnClick()
        {
            InventoryGui gui = InventoryGui.instance;
            var hub = (gui != null) ? gui.m_currentContainer : null;
            if (hub == null || !SortingChestPiece.IsOurs(hub)) return;
            Distributor.Result r = Distributor.SortNow(hub);
            Say(r);
        }

        private static void OnPauseClick()
        {
            InventoryGui gui = InventoryGui.instance;
            var hub = (gui != null) ? gui.m_currentContainer : null;
            if (hub == null || !SortingChestPiece.IsOurs(hub)) return;
            bool on = Paused.Toggle(hub);
            _knowsState = false;   // repaint on the next Tick
            var player = Player.m_localPlayer;
            if (player != null)
            {
                player.Message(MessageHud.MessageType.TopLeft,
                    Texts.Get(on ? "message.paused" : "message.resumed"));
            }
        }

        private static void Say(Distributor.Result result)
        {
            var player = Player.m_localPlayer;
            if (player == null) return;
            // Moved 12 and Gleaned 5 pass 17 as "count". With nothing moved but 3 stuck, the
            // sorted message is shown with 0, followed by the stuck message.
            int total = result.Moved + result.Gleaned;
            string text;
            if (total == 0 && result.Stuck == 0) text = Texts.Get("message.none");
            else
            {
                text = Texts.Get("message.sorted", "count", total.ToString());
                if (result.Stuck > 0)
                    text += ", " + Texts.Get("message.stuck", "count", result.Stuck.ToString());
            }
            player.Message(MessageHud.MessageType.TopLeft, text);
        }
    }
}

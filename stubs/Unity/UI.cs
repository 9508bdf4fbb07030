/*
 * Stand-in for Unity's UI and TextMeshPro: canvases, graphics that take raycasts, buttons with
 * their click events, and text labels. Nothing is drawn; Engine reads these to deliver clicks and
 * to list what is on screen.
 */
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }

    public sealed class Canvas : Component
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    // Persistent calls are the ones a prefab carries and an Instantiate copies; listeners added
    // at run time are not copied.
    public class UnityEvent
    {
        internal List<UnityAction> persistent = new List<UnityAction>();
        readonly List<UnityAction> runtime = new List<UnityAction>();

        public void AddListener(UnityAction call) => runtime.Add(call);
        public void Invoke()
        {
            foreach (var c in persistent.ToArray()) c();
            foreach (var c in runtime.ToArray()) c();
        }
        public int GetPersistentEventCount() => persistent.Count;
        public string GetPersistentMethodName(int index) => persistent[index].Method.Name;

        // Host part: what the game's menus set up in the editor.
        public void AddPersistentListener(UnityAction call) => persistent.Add(call);

        internal UnityEvent CopyPersistent()
        {
            var copy = (UnityEvent)System.Activator.CreateInstance(GetType());
            copy.persistent = new List<UnityAction>(persistent);
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Component
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic { }

    public class Button : Component
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public sealed class CanvasScaler : Component
    {
        public enum ScaleMode { ScaleWithScreenSize }
        // The screen is the 1920x1080 reference, so a scaler at that reference scales by 1.
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }

    public sealed class GraphicRaycaster : Component { }
    public sealed class RectMask2D : Component { }
}

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, TopRight = 260, MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, BottomLeft = 1025 }
    public enum FontStyles { Bold = 1 }
    public enum TextOverflowModes { Ellipsis = 1, Truncate = 3 }

    public class TMP_FontAsset : UnityEngine.Object { }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; } = new TMP_FontAsset { name = "Default SDF" };
    }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text;
        public TMP_FontAsset font;
        public UnityEngine.Material fontSharedMaterial;
        public float fontSize;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping, richText;
        public TextOverflowModes overflowMode;
        public FontStyles fontStyle;
        public UnityEngine.Vector4 margin;
    }
}

/*
 * Builds top-left anchored UI rectangles, images, TextMeshPro labels and buttons from one palette,
 * then drives those buttons each frame through Pump. Button appends each button it makes to a
 * caller-owned list. Every frame the caller passes that list to Pump, along with the pointer
 * position, the press and held flags and a drag reference that persists between frames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ModDeck;

// small widget/layout helpers: rect+image+text builders and a button model with a
// per-frame "pump" that drives hover styling, clicks and horizontal drag-sliders.
internal static class Ui
{
    /// <summary>
    /// Shared by every label; FontMat replaces the font's material only when it is set.
    /// </summary>
    internal static TMP_FontAsset Font;
    internal static Material FontMat;

    internal static readonly Color Orange  = new(1f, 0.58f, 0.12f);
    internal static readonly Color Panel   = new(0.05f, 0.055f, 0.07f, 0.98f);
    internal static readonly Color Side    = new(0.07f, 0.075f, 0.09f, 1f);
    internal static readonly Color RowA    = new(0.085f, 0.092f, 0.11f, 1f);
    internal static readonly Color RowB    = new(0.070f, 0.076f, 0.092f, 1f);
    internal static readonly Color BtnCol  = new(0.17f, 0.19f, 0.23f, 1f);
    internal static readonly Color BtnOver = new(1f, 0.58f, 0.12f, 1f);
    internal static readonly Color BtnOff  = new(0.11f, 0.12f, 0.14f, 1f);
    internal static readonly Color Grey    = new(0.6f, 0.63f, 0.68f);
    internal static readonly Color Dim     = new(0.38f, 0.40f, 0.44f);
    internal static readonly Color Green   = new(0.35f, 0.9f, 0.5f);

    /// <summary>
    /// Pivot and both anchors sit at the parent's top-left, so pos is an offset from that corner
    /// (negative y goes down) and size is the absolute width and height.
    /// </summary>
    internal static RectTransform Rect(RectTransform parent, Vector2 pos, Vector2 size, string name = "R")
    {
        var rt = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.pivot = new Vector2(0f, 1f);
        rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        return rt;
    }

    internal static Image Img(RectTransform rt, Color c, bool raycast = false)
    {
        var im = rt.gameObject.AddComponent<Image>();
        im.color = c;
        im.raycastTarget = raycast;
        return im;
    }

    internal static TextMeshProUGUI Text(RectTransform parent, string text, float size, Color color,
        TextAlignmentOptions align, Vector2 pos, Vector2 box, bool wrap = false)
    {
        var rt = Rect(parent, pos, box, "T");
        var t = rt.gameObject.AddComponent<TextMeshProUGUI>();
        t.font = Font;
        if (FontMat) t.fontSharedMaterial = FontMat;
        t.fontSize = size;
        t.color = color;
        t.alignment = align;
        t.enableWordWrapping = wrap;
        // Wrapped text is cut off at the box edge; single-line text ends in an ellipsis.
        t.overflowMode = wrap ? TextOverflowModes.Truncate : TextOverflowModes.Ellipsis;
        t.richText = true;
        t.raycastTarget = false;
        t.text = text;
        return t;
    }

    /// <summary>
    /// With on false the button starts with the Off fill and a Dim label; a null label gives a bare
    /// coloured box.
    /// </summary>
    internal static Btn Button(List<Btn> into, RectTransform parent, string label, Vector2 pos, Vector2 size,
        Action click, float fontSize = 18f, bool on = true)
    {
        var rt = Rect(parent, pos, size, "B");
        var b = new Btn { Rt = rt, Img = Img(rt, on ? BtnCol : BtnOff), Click = click, On = on,
                          Base = BtnCol, Over = BtnOver, Off = BtnOff };
        if (label != null)
        {
            b.Label = Text(rt, label, fontSize, on ? Color.white : Dim, TextAlignmentOptions.Midline,
                Vector2.zero, size);
            b.Label.fontStyle = FontStyles.Bold;
            b.Label.margin = new Vector4(6, 0, 6, 0);
        }
        into.Add(b);
        return b;
    }

    // Drive hover styling, clicks and drag-sliders for a list of buttons. Returns the hovered one.
    internal static Btn Pump(List<Btn> list, Vector2 mouse, bool click, bool held, ref Btn dragging)
    {
        Btn hovered = null;
        foreach (var b in list)
        {
            if (b.Rt == null || !b.Rt.gameObject.activeInHierarchy) continue;
            bool over = b.On && RectTransformUtility.RectangleContainsScreenPoint(b.Rt, mouse, null);
            // Disabled comes first, then hovered or selected, then base; a Selected button keeps
            // the highlight even when the pointer is elsewhere.
            if (b.Img)   b.Img.color   = !b.On ? b.Off : (over || b.Selected) ? b.Over : b.Base;
            if (b.Label) b.Label.color = !b.On ? Dim : (over || b.Selected) ? b.TextOver : b.Text;
            // When buttons overlap, the last one in list order becomes hovered, though Hover fires
            // for each of them.
            if (over) { hovered = b; b.Hover?.Invoke(); }
        }
        if (click && hovered != null)
        {
            // The drag stored in the caller's reference outlives this frame and continues after
            // the pointer leaves the button.
            if (hovered.Drag != null) dragging = hovered;
            hovered.Click?.Invoke();
        }
        if (dragging != null)
        {
            if (!held || dragging.Rt == null) dragging = null;
            else if (RectTransformUtility.ScreenPointToLocalPointInRectangle(dragging.Rt, mouse, null, out var lp))
            {
                // Local x is measured from the pivot, which is the left edge for Rect-built
                // buttons, and the width is floored at 1 to avoid dividing by zero; x 50 on a
                // 200-wide slider gives 0.25, and positions past either edge clamp to 0 or 1.
                float t = Mathf.Clamp01(lp.x / Mathf.Max(1f, dragging.Rt.rect.width));
                dragging.Drag(t);
            }
        }
        return hovered;
    }
}

/// <summary>
/// Plain state read by Pump; a non-null Drag makes the button act as a slider.
/// </summary>
internal class Btn
{
    public RectTransform Rt;
    public Image Img;
    public TextMeshProUGUI Label;
    public Action Click;
    public Action<float> Drag;
    public Action Hover;
    public Color Base, Over, Off, Text = Color.white, TextOver = Color.black;
    public bool Selected, On = true;
}

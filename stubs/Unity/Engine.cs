/*
 * Stand-in for the Unity player, the host part that no plugin calls: the list of live objects,
 * the frame loop (Awake, Start once, Update, then the destroys of the frame), scene loads that
 * keep the objects marked DontDestroyOnLoad, the event system that delivers a left click to the
 * UI button under the pointer, and a list of the text labels on screen in place of a renderer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly Vector2 Screen = new Vector2(1920f, 1080f);
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Object> Doomed = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static Button pressed;

        // Calls a behaviour's Awake, Start or Update, private ones included; an exception is logged
        // and the frame goes on, as in the engine.
        internal static void Send(MonoBehaviour mb, string message)
        {
            var key = (mb.GetType(), message);
            if (!messages.TryGetValue(key, out var m))
            {
                for (var t = mb.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            try { m?.Invoke(mb, null); }
            catch (TargetInvocationException e) { Console.WriteLine("[Error  : Unity Log] " + e.InnerException); }
        }

        // Points a copied component's references to parts of the original at the copy's parts;
        // events keep only their persistent calls.
        internal static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(c);
                    if (v is Object o && map.TryGetValue(o, out var copy)) f.SetValue(c, copy);
                    else if (v is UnityEvent e) f.SetValue(c, e.CopyPersistent());
                }
        }

        public static void Frame()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = 1f / 60f;
            Time.unscaledTime += 1f / 60f;
            Pointer();
            foreach (var go in Objects.ToArray())
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (!go.activeInHierarchy || mb.destroyed) continue;
                    if (!mb.started) { mb.started = true; Send(mb, "Start"); }
                    Send(mb, "Update");
                }
            foreach (var o in Doomed.ToArray()) Kill(o);
            Doomed.Clear();
            Objects.RemoveAll(g => g.destroyed);
        }

        static void Kill(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                foreach (var ch in g.transform.children.ToArray()) Kill(ch.gameObject);
                g.transform.SetParent(null, false);
                foreach (var c in g.components) c.destroyed = true;
                g.destroyed = true;
            }
            else if (o is Component c)
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
        }

        // Unloads every root object not kept across scenes, then builds the next scene.
        public static void LoadScene(Action build)
        {
            foreach (var g in Objects.Where(g => g.transform.parent == null && !g.keep).ToArray()) Kill(g);
            Objects.RemoveAll(g => g.destroyed);
            build();
        }

        // Active objects in draw order: canvases by sortingOrder, each in hierarchy order.
        static IEnumerable<GameObject> Drawn() =>
            Objects.Where(g => g.transform.parent == null && g.activeInHierarchy)
                .OrderBy(g => g.GetComponent<Canvas>()?.sortingOrder ?? 0).SelectMany(Tree);
        static IEnumerable<GameObject> Tree(GameObject g) =>
            new[] { g }.Concat(g.transform.children.Where(c => c.gameObject.activeSelf).SelectMany(c => Tree(c.gameObject)));

        static int Order(Component c)
        {
            for (var t = c.transform; t != null; t = t.parent)
                if (t.GetComponent<Canvas>() is Canvas cv) return cv.sortingOrder;
            return 0;
        }

        // A button takes the click unless a raycast target of a canvas drawn above it covers the point.
        static Button ButtonAt(Vector2 at)
        {
            var drawn = Drawn().Where(g => g.transform is RectTransform rt && rt.Contains(at)).SelectMany(g => g.components).ToList();
            int top = drawn.OfType<Graphic>().Where(g => g.raycastTarget).Select(Order).DefaultIfEmpty(int.MinValue).Max();
            return drawn.OfType<Button>().LastOrDefault(b => Order(b) >= top);
        }

        // A click goes to the button that the left button was pressed and released over.
        static void Pointer()
        {
            var m = Mouse.current;
            if (m.leftButton.wasPressedThisFrame) pressed = ButtonAt(m.position.ReadValue());
            if (!m.leftButton.wasReleasedThisFrame) return;
            var b = ButtonAt(m.position.ReadValue());
            if (b && b == pressed) b.onClick.Invoke();
            pressed = null;
        }

        // Every visible label with the screen point of its centre, rich-text tags left out; a label
        // outside a RectMask2D above it is clipped.
        public static IEnumerable<(string text, Vector2 at)> Labels()
        {
            foreach (var g in Drawn())
            {
                var t = g.GetComponent<TextMeshProUGUI>();
                if (t == null || !(g.transform is RectTransform rt)) continue;
                var text = Regex.Replace(t.text ?? "", "<[^>]*>", "").Trim();
                var r = rt.rect;
                var at = rt.ToScreen(new Vector2(r.x + r.width / 2f, r.y + r.height / 2f));
                bool clipped = false;
                for (var p = rt.parent; p != null; p = p.parent)
                    if (p.GetComponent<RectMask2D>() && !((RectTransform)p).Contains(at)) clipped = true;
                if (text.Length > 0 && !clipped) yield return (text, at);
            }
        }
    }
}

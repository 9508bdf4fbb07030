/*
 * Stand-in for the Unity engine's object model: objects that compare equal to null once
 * destroyed, game objects holding components, the transform hierarchy and the RectTransform
 * layout rules of the UI, measured against a 1920x1080 screen with its origin at the bottom left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        internal bool destroyed;
        public string name;
        public HideFlags hideFlags;

        static bool Alive(Object o) => o is not null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u && this == u;
        public override int GetHashCode() => base.GetHashCode();

        internal Object Copy() => (Object)MemberwiseClone();

        // Copies the object with its children and components; references inside the copy that
        // pointed at parts of the original point at the copy's own parts.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var made = new List<Component>();
            var go = original.CloneTree(parent, map, made);
            foreach (var c in made) Engine.Remap(c, map);
            // Awake goes to every copied MonoBehaviour here, even under an inactive object; Unity
            // delays Awake until the object is active.
            foreach (var c in made) if (c is MonoBehaviour mb) Engine.Send(mb, "Awake");
            return go;
        }

        // Takes effect at the end of the frame, as in the engine.
        public static void Destroy(Object o) { if (o) Engine.Doomed.Add(o); }
        /// <summary>
        /// Only a GameObject is accepted, and any other object fails the cast; Unity also takes a
        /// component and keeps its game object.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) => ((GameObject)o).keep = true;
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool activeSelf = true, keep;
        public Transform transform { get; private set; }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (var t in types) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
            Engine.Objects.Add(this);
        }

        void Attach(Component c) { c.gameObject = this; c.name = name; components.Add(c); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            // A canvas lays out its children on the screen, so its transform becomes a RectTransform.
            if (t == typeof(Canvas) && !(transform is RectTransform)) UseRectTransform();
            var c = (Component)Activator.CreateInstance(t, true);
            Attach(c);
            if (c is MonoBehaviour mb) Engine.Send(mb, "Awake");
            return c;
        }

        void UseRectTransform()
        {
            // Canvases go on new root objects, so there is no parent or child to carry over.
            var rt = new RectTransform { localScale = transform.localScale };
            components[components.IndexOf(transform)] = rt;
            transform.destroyed = true;
            rt.gameObject = this; rt.name = name; transform = rt;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            includeInactive || activeInHierarchy
                ? GetComponents<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray()
                : new T[0];
        T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// Only the flag changes here; Unity also sends OnEnable or OnDisable to the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal GameObject CloneTree(Transform parent, Dictionary<Object, Object> map, List<Component> made)
        {
            var go = (GameObject)Copy();
            map[this] = go;
            go.components = new List<Component>();
            go.keep = false;
            foreach (var c in components)
            {
                var cc = (Component)c.Copy();
                cc.gameObject = go;
                if (cc is MonoBehaviour mb) mb.started = false;
                map[c] = cc;
                go.components.Add(cc);
                made.Add(cc);
            }
            go.transform = (Transform)map[transform];
            go.transform.children = new List<Transform>();
            go.transform.parentT = null;
            go.transform.SetParent(parent, false);
            Engine.Objects.Add(go);
            foreach (var ch in transform.children) ch.gameObject.CloneTree(go.transform, map, made);
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    public class Transform : Component
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localScale = Vector3.one;

        public Transform parent => parentT;
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        /// <summary>
        /// Only direct children are matched by their exact name; Unity's Find also takes a
        /// slash-separated path to a deeper descendant.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);

        /// <summary>
        /// worldPositionStays is ignored and nothing local is adjusted; Unity with true changes
        /// local values so the world position, rotation and scale stay as they were.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 pivot = new Vector2(0.5f, 0.5f), anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition, sizeDelta = new Vector2(100f, 100f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }

        // A root canvas covers the screen; a child's size is its share of the parent's plus sizeDelta.
        Vector2 ParentSize => parent is RectTransform p ? p.Size : Engine.Screen;
        Vector2 Size => parent is RectTransform ? Vector2.Scale(ParentSize, anchorMax - anchorMin) + sizeDelta : Engine.Screen;
        public Rect rect { get { var s = Size; return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y); } }

        // Where this rectangle's pivot sits in its parent's space, or on the screen for a root.
        Vector2 PivotInParent
        {
            get
            {
                if (!(parent is RectTransform p)) return Vector2.Scale(pivot, Engine.Screen);
                var pr = p.rect;
                var anchor = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
                return new Vector2(pr.x, pr.y) + Vector2.Scale(anchor, ParentSize) + anchoredPosition;
            }
        }

        internal Vector2 ToScreen(Vector2 local)
        {
            var q = PivotInParent + new Vector2(local.x * localScale.x, local.y * localScale.y);
            return parent is RectTransform p ? p.ToScreen(q) : q;
        }

        internal Vector2 FromScreen(Vector2 point)
        {
            var q = (parent is RectTransform p ? p.FromScreen(point) : point) - PivotInParent;
            return new Vector2(q.x / localScale.x, q.y / localScale.y);
        }

        internal bool Contains(Vector2 point)
        {
            var l = FromScreen(point);
            var r = rect;
            return l.x >= r.x && l.x <= r.x + r.width && l.y >= r.y && l.y <= r.y + r.height;
        }
    }

    public sealed class Camera : Component { }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) => rect.Contains(screenPoint);
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.FromScreen(screenPoint);
            return true;
        }
    }
}

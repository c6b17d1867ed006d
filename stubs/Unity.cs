// Stand-in for the Unity engine, UnityEngine.UI and TMPro: a plain object tree with only the members that the
// plugin, the example and the tests call. Positions are translations only; there are no frames and no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Models a bare object tree: every GameObject starts with a RectTransform as its first
    /// component, and Transforms link parents to children. World positions, activity and component
    /// lookups are found by walking that chain.
    /// </summary>
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }
        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        // Local positions are kept, as with worldPositionStays false.
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Component
        {
            GameObject copy = original.gameObject.Clone(parent);
            return (T)copy.components[original.gameObject.components.IndexOf(original)];
        }

        public static void Destroy(Object o)
        {
            // Destruction takes effect at once here, whereas Unity defers Object.Destroy until the
            // end of the current frame.
            o.destroyed = true;
            if (o is Component component) component.gameObject.components.Remove(component);
            else ((GameObject)o).transform.SetParent(null);
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new();
        private bool active = true;
        public RectTransform transform => (RectTransform)components[0];
        public GameObject(string name) { this.name = name; AddComponent<RectTransform>(); }
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => active = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // Sends the new component its private Awake, as the engine does.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new() { gameObject = this };
            components.Add(component);
            // Awake runs here even on an inactive object, while Unity holds it back until the
            // object becomes active.
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        internal GameObject Clone(Transform parent)
        {
            // The copy keeps the original name, while Unity's Instantiate adds "(Clone)" to it.
            var copy = new GameObject(name) { active = active };
            copy.components = components.Select(component => component.CopyTo(copy)).ToList();
            copy.transform.children = new();
            copy.transform.SetParent(parent);
            foreach (Transform child in transform.children) child.gameObject.Clone(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public RectTransform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        /// <summary>
        /// includeInactive is ignored and inactive children are always searched, unlike Unity when
        /// it is false.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.components.OfType<T>().Concat(transform.children.SelectMany(child => child.GetComponentsInChildren<T>(includeInactive))).ToArray();

        internal Component CopyTo(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Behaviour : Component { public bool enabled = true; }
    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal List<Transform> children = new();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Vector3 position { get => parent ? parent.position + localPosition : localPosition; set => localPosition = parent ? value - parent.position : value; }
        public Vector3 TransformPoint(Vector3 point) => position + point;
        public Vector3 InverseTransformPoint(Vector3 point) => point - position;
        public Transform Find(string name) => children.Find(child => child.name == name);
        public int GetSiblingIndex() => parent.children.IndexOf(this);
        public void SetSiblingIndex(int index) { parent.children.Remove(this); parent.children.Insert(index, this); }

        internal void SetParent(Transform value)
        {
            parent?.children.Remove(this);
            parent = value;
            value?.children.Add(this);
        }
    }

    // Every object carries one, as UI objects do.
    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, sizeDelta;
        public Rect rect => new() { center = new Vector2((0.5f - pivot.x) * sizeDelta.x, (0.5f - pivot.y) * sizeDelta.y) };
    }

    public struct Vector2(float x, float y)
    {
        public float x = x, y = y;
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
    }

    public struct Vector3(float x, float y, float z)
    {
        public float x = x, y = y, z = z;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Rect { public Vector2 center; }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour { public bool raycastTarget = true; }
    public class Image : Graphic { }

    public class Button : MonoBehaviour
    {
        public ButtonClickedEvent onClick = new();
        public Navigation navigation;

        public class ButtonClickedEvent
        {
            private Action listeners;
            public void AddListener(Action listener) => listeners += listener;
            public void Invoke() => listeners?.Invoke();
        }
    }

    public struct Navigation
    {
        public Mode mode;
        public enum Mode { Automatic, None }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text;
        public bool enableAutoSizing;
        public float fontSizeMin, fontSizeMax;
        public UnityEngine.RectTransform rectTransform => transform;
    }
}

// Stand-in for Unity's scene objects: UnityEngine.Object (with Unity's "destroyed equals null"), GameObject, Component,
// Transform, RectTransform, Behaviour and MonoBehaviour (coroutines).
// The frame loop that drives them is EngineHost (EngineHost.cs).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { EngineHost.DestroyObject(obj); }
        /// <summary>
        /// Both Destroy and DestroyImmediate make the same call here. Unity defers Destroy until
        /// the end of the current frame and removes the object at once only in DestroyImmediate.
        /// </summary>
        public static void DestroyImmediate(Object obj) { EngineHost.DestroyObject(obj); }

        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in EngineHost.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                Component c = go.GetComponent(type);
                if (!ReferenceEquals(c, null)) return c;
            }
            return null;
        }

        public static Object Instantiate(Object original)
        {
            if (original is GameObject go) return go.Clone();
            if (original is Component c) return c.gameObject.Clone().GetComponent(c.GetType());
            Object copy = (Object)original.MemberwiseClone();
            copy.name = original.name + "(Clone)";
            return copy;
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        internal Object ShallowCopy() { return (Object)MemberwiseClone(); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            tag = "Untagged";
            Transform t = new Transform();
            t.gameObject = this;
            components.Add(t);
            EngineHost.objects.Add(this);
        }

        public string tag { get; set; }
        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get
            {
                if (!active || destroyed) return false;
                Transform p = transform.parent;
                return ReferenceEquals(p, null) || p.gameObject.activeInHierarchy;
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (typeof(RectTransform).IsAssignableFrom(type) || typeof(EventSystems.UIBehaviour).IsAssignableFrom(type))
            {
                // uGUI objects carry a RectTransform in place of the Transform
                if (!(transform is RectTransform))
                {
                    RectTransform rt = new RectTransform();
                    rt.gameObject = this;
                    transform.MoveTo(rt);
                    components[0] = rt;
                }
                if (typeof(RectTransform).IsAssignableFrom(type)) return transform;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            c.destroyed = false;
            components.Add(c);
            if (c is MonoBehaviour mb) EngineHost.AddBehaviour(mb);
        }

        public T GetComponent<T>()
        {
            Component c = GetComponent(typeof(T));
            return ReferenceEquals(c, null) ? default(T) : (T)(object)c;
        }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool before = activeInHierarchy;
            active = value;
            if (before != activeInHierarchy) EngineHost.ActiveChanged(this, activeInHierarchy);
        }

        /// <summary>
        /// Only an exact match on the object's own name is found here. Unity's GameObject.Find also
        /// accepts a hierarchy path written with slashes.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineHost.objects)
                if (!go.destroyed && go.activeInHierarchy && go.name == name) return go;
            return null;
        }
        /// <summary>
        /// A tag that no object carries gives null in this stub, and so does a tag that was never
        /// defined. Unity throws for an undefined tag.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            foreach (GameObject go in EngineHost.objects)
                if (!go.destroyed && go.activeInHierarchy && go.tag == tag) return go;
            return null;
        }

        /// <summary>
        /// Only this object and shallow copies of its components are cloned; its child transforms
        /// are not. Unity's Instantiate copies the whole hierarchy beneath the object.
        /// </summary>
        internal GameObject Clone()
        {
            GameObject copy = new GameObject(name + "(Clone)");
            copy.tag = tag;
            copy.active = active;
            for (int i = 1; i < components.Count; i++)
            {
                if (components[i].destroyed) continue;
                Component c = (Component)components[i].ShallowCopy();
                if (c is MonoBehaviour mb) mb.ResetEngineState();
                copy.Attach(c);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }

        public void SetParent(Transform p)
        {
            if (!ReferenceEquals(parentTransform, null)) parentTransform.children.Remove(this);
            parentTransform = p;
            if (!ReferenceEquals(p, null)) p.children.Add(this);
        }

        private int GetSiblingIndex() { return ReferenceEquals(parentTransform, null) ? 0 : parentTransform.children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (ReferenceEquals(parentTransform, null)) return;
            List<Transform> list = parentTransform.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        internal void MoveTo(Transform other)
        {
            Transform p = parentTransform;
            int index = GetSiblingIndex();
            if (!ReferenceEquals(p, null)) { p.children[index] = other; other.parentTransform = p; }
            foreach (Transform child in children) { child.parentTransform = other; other.children.Add(child); }
            children.Clear();
            parentTransform = null;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;
        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (value == isEnabled) return;
                isEnabled = value;
                if (this is MonoBehaviour mb && !destroyed && gameObject.activeInHierarchy) EngineHost.EnabledChanged(mb, value);
            }
        }
        public bool isActiveAndEnabled { get { return !destroyed && isEnabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enabledSent;

        internal void ResetEngineState() { awoken = started = enabledSent = false; }

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine); }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in EngineHost.coroutines.ToArray())
                if (c.routine == routine) EngineHost.StopCoroutine(c);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) EngineHost.StopCoroutine(routine); }
        /// <summary>Stops this behaviour's coroutines whose iterator method has that name.</summary>
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in EngineHost.coroutines.ToArray())
                if (ReferenceEquals(c.owner, this) && c.methodName == methodName) EngineHost.StopCoroutine(c);
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineHost.coroutines.ToArray())
                if (ReferenceEquals(c.owner, this)) EngineHost.StopCoroutine(c);
        }
    }
}

// Stand-in for the Unity engine: objects, game objects, components and transforms.
#pragma warning disable 660, 661
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string _name;
        internal bool destroyed;

        public virtual string name { get { return _name; } set { _name = value; } }

        /// <summary>
        /// This uses the short type name, as in "Player (GameObject)". Unity prints the full name,
        /// as in "Player (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, default, default); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, default, default); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, true, position, rotation); }

        // Copies the object's whole hierarchy; references inside it point at the copies.
        static Object Clone(Object original, Transform parent, bool placed, Vector3 pos, Quaternion rot)
        {
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject root = Copy(src, map);
            root.name = src.name + "(Clone)";
            // An inactive prefab gives an active clone here, while Unity keeps the instance
            // inactive like its source.
            if (src.prefab) root.active = true;
            foreach (var kv in map)
                if (kv.Key is Component c && !(c is Transform)) CopyFields(c, (Component)kv.Value, map);
            Transform t = root.transform;
            if (parent != null) { t._parent = parent; parent.children.Add(t); }
            else if (placed) { t.localPosition = pos; t.localRotation = rot; }
            else { t.localPosition = src.transform.position; t.localRotation = src.transform.rotation; }
            if (EngineHost.playing && root.activeInHierarchy) EngineHost.Activate(root, true);
            return map[original];
        }

        static GameObject Copy(GameObject s, Dictionary<Object, Object> map)
        {
            var g = new GameObject(s.name) { tag = s.tag, layer = s.layer, active = s.active };
            map[s] = g;
            map[s.transform] = g.transform;
            g.transform.localPosition = s.transform.localPosition;
            g.transform.localRotation = s.transform.localRotation;
            foreach (var c in s.components)
                if (!(c is Transform)) map[c] = g.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (var ch in s.transform.children)
            {
                var t = Copy(ch.gameObject, map).transform;
                t._parent = g.transform;
                g.transform.children.Add(t);
            }
            return g;
        }

        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static void CopyFields(Component s, Component d, Dictionary<Object, Object> map)
        {
            for (Type t = s.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(All)) f.SetValue(d, Map(f.GetValue(s), map));
            if (s is Behaviour b) ((Behaviour)d)._enabled = b._enabled;
            d.Copied();
        }

        // Lists and arrays become new ones; references into the copied hierarchy are remapped.
        static object Map(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var n) ? n : v;
            if (v is Array a && a.Rank == 1)
            {
                var b = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) b.SetValue(Map(a.GetValue(i), map), i);
                return b;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in l) n.Add(Map(e, map));
                return n;
            }
            // Any other reference value, such as a dictionary or a plain class instance, is shared
            // between the original and the copy. Unity never shares these, since it copies
            // serialized data only.
            return v;
        }

        /// <summary>
        /// Destruction takes effect at once, so the object compares equal to null right after the
        /// call, where Unity waits until the end of the frame. A Transform is removed like any
        /// other component here, where Unity refuses with an error.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject g)
            {
                if (EngineHost.playing && g.activeInHierarchy) EngineHost.Activate(g, false);
                g.transform._parent?.children.Remove(g.transform);
                g.transform._parent = null;
                Kill(g);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && EngineHost.playing && c.gameObject.activeInHierarchy)
                {
                    if (b.awoken && b.enabled) EngineHost.Send(b, "OnDisable");
                    EngineHost.Stop(b, true);
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void Kill(GameObject g)
        {
            g.destroyed = true;
            EngineHost.objects.Remove(g);
            foreach (var c in g.components) c.destroyed = true;
            foreach (var t in g.transform.children) Kill(t.gameObject);
        }

        // Components of T on active scene objects; T may be any class or interface.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are matched, so FindObjectsOfType<GameObject>() gives an empty array
            // in this stub. Unity returns the active game objects.
            var list = new List<T>();
            foreach (var g in EngineHost.objects)
                if (g.activeInHierarchy)
                    foreach (var c in g.components)
                        if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true, prefab;
        readonly Transform _transform;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            _transform = (Transform)Attach(new Transform());
            EngineHost.objects.Add(this);
        }

        public Transform transform { get { return _transform; } }
        public bool activeSelf { get { return active; } }

        // Prefabs and destroyed objects are never active in the scene.
        public bool activeInHierarchy
        {
            get
            {
                var p = _transform._parent;
                return active && !destroyed && (p == null ? !prefab : p.gameObject.activeInHierarchy);
            }
        }

        internal bool InScene
        {
            get { var t = _transform; while (t._parent != null) t = t._parent; return !destroyed && !t.gameObject.prefab; }
        }

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (EngineHost.playing && was != activeInHierarchy) EngineHost.Activate(this, value);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var c = Attach((Component)Activator.CreateInstance(type, true));
            if (EngineHost.playing && activeInHierarchy && c is Behaviour b) EngineHost.Wake(b);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }

        public T GetComponentInChildren<T>()
        {
            var all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            Collect(this, list);
            return list.ToArray();
        }

        // Depth first, the object itself first, inactive objects skipped.
        static void Collect<T>(GameObject g, List<T> list)
        {
            if (!g.active) return;
            foreach (var c in g.components) if (c is T t) list.Add(t);
            foreach (var ch in g._transform.children) Collect(ch.gameObject, list);
        }

        /// <summary>
        /// Only whole names are compared. Unity also reads a '/' in the name as a path through the
        /// hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (var g in EngineHost.objects) if (g.activeInHierarchy && g.name == name) return g;
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            var all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array here, and null from
        /// FindGameObjectWithTag, unlike Unity, which throws for such a tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineHost.objects.FindAll(g => g.activeInHierarchy && g.tag == tag).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        internal virtual void Copied() { }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t._parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true, awoken, started;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!value) Off();
                if (EngineHost.playing && awoken && gameObject.activeInHierarchy) EngineHost.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        internal virtual void Off() { }
    }

    public class MonoBehaviour : Behaviour
    {
        // Runs the coroutine to its first yield at once; refused on an inactive object.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this, root = routine };
            c.stack.Push(routine);
            EngineHost.routines.Add(c);
            c.Step();
            return c;
        }

        // The parameterless method of that name, searched from the most derived class up.
        public Coroutine StartCoroutine(string methodName)
        {
            var m = EngineHost.Method(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine) { if ((object)routine != null) routine.done = true; }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in EngineHost.routines) if (c.owner == this && c.root == routine) c.done = true;
        }

        public void StopAllCoroutines() { EngineHost.Stop(this, false); }

        public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            var c = StartCoroutine(Repeat(methodName, time, repeatRate));
            if ((object)c != null) c.invoke = true;
        }

        IEnumerator Repeat(string methodName, float time, float repeatRate)
        {
            yield return new WaitForSeconds(time);
            while (true)
            {
                EngineHost.Send(this, methodName);
                if (repeatRate < 0) yield break;
                yield return new WaitForSeconds(repeatRate);
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        internal Transform _parent;
        internal List<Transform> children = new List<Transform>();

        // A child moves and turns with its parent (no scale).
        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition; }
            set { localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Transform parent { get { return _parent; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            bool was = gameObject.activeInHierarchy;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
            if (EngineHost.playing && was != gameObject.activeInHierarchy) EngineHost.Activate(gameObject, !was);
        }

        public void LookAt(Transform target) { LookAt(target.position); }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(d);
        }
    }
}

// Stand-in of Unity's player loop: the object registry, the lifecycle messages, the frame loop, Instantiate's cloning
// and the scene load (Awake/OnEnable after the scene is built, empty serialized references filled with blanks).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static readonly HashSet<string> leftEmpty = new HashSet<string>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static bool buildingAssets;
        static bool loading, cloning;
        static float fixedAccumulator;

        public static int FrameCount { get; private set; }
        public static bool QuitRequested { get; internal set; }
        public static Exception LastException { get; internal set; }
        public static string DataPath { get; set; }

        // ---- the registry ----
        internal static void Register(GameObject go) { objects.Add(go); }
        internal static bool IsAsset(GameObject go)
        {
            for (var t = go.transform; t != null; t = t.parent) if (t.gameObject.isAsset) return true;
            return false;
        }
        internal static List<GameObject> LiveObjects() { return objects.Where(g => !g.destroyed && !IsAsset(g)).ToList(); }
        internal static IEnumerable<T> Live<T>()
        {
            foreach (var go in objects.ToList())
                if (!go.destroyed && go.activeInHierarchy && !IsAsset(go))
                    foreach (var c in go.components.OfType<T>().ToList())
                        if ((c as Object)) yield return c;
        }

        // ---- scene and assets, for the host and the tests ----
        public static void BeginScene() { loading = true; }
        public static void EndScene()
        {
            foreach (var c in objects.ToList().SelectMany(g => g.components.ToList())) FillFields(c, 0);
            loading = false;
            foreach (var canvas in objects.ToList().SelectMany(g => g.components.OfType<Canvas>())) canvas.Place(true);
            foreach (var go in objects.ToList())
                if (!go.destroyed && go.activeInHierarchy && !IsAsset(go))
                    foreach (var mb in go.components.OfType<MonoBehaviour>().ToList()) Awaken(mb);
        }
        public static GameObject Asset(string name, params Type[] components)
        {
            buildingAssets = true;
            try { return new GameObject(name, components); }
            finally { buildingAssets = false; }
        }
        public static void LeaveEmpty(Component component, string field) { leftEmpty.Add(component.GetInstanceID() + "." + field); }
        public static void Reset()
        {
            loading = cloning = false;
            foreach (var go in objects.ToList()) if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            objects.Clear(); destroyQueue.Clear(); coroutines.Clear(); leftEmpty.Clear();
            loading = cloning = buildingAssets = false;
            FrameCount = 0; fixedAccumulator = 0f; QuitRequested = false; LastException = null;
            Time.timeScale = 1f; Time.time = Time.unscaledTime = Time.fixedTime = 0f; Time.frameDelta = 0f;
            Resources.Clear(); PlayerPrefs.Reload(); Input.Clear();
        }
        public static void SendToAll(string message, object value)
        {
            foreach (var go in LiveObjects()) go.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
        }

        // ---- the frame loop ----
        public static void Frame()
        {
            FrameCount++;
            // Every frame lasts exactly 1/60 s, whatever real time passed, where Unity measures
            // the real frame time.
            Time.frameDelta = 1f / 60f;
            Time.unscaledTime += Time.frameDelta;
            Time.time += Time.deltaTime;
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-5f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    // A behaviour still waiting for Start skips the fixed steps of its first
                    // frame, since Start runs only after them; Unity calls Start before the first
                    // FixedUpdate.
                    foreach (var mb in Running()) if (mb.started) Call(mb, "FixedUpdate", null);
                    Physics.Simulate(Time.fixedDeltaTime);
                    Resume(Coroutine.Wait.Fixed);
                }
                finally { Time.inFixedStep = false; }
            }
            Physics.SendMouseEvents();
            foreach (var mb in Running())
                if (!mb.started)
                {
                    mb.started = true;
                    if (Call(mb, "Start", null) is IEnumerator routine) mb.StartCoroutine(routine);
                }
            foreach (var mb in Running()) if (mb.started) Call(mb, "Update", null);
            Resume(Coroutine.Wait.Frame);
            Animator.UpdateAll();
            AudioSource.UpdateAll();
            foreach (var mb in Running()) if (mb.started) Call(mb, "LateUpdate", null);
            foreach (var canvas in Live<Canvas>().ToList()) canvas.Place(false);
            Resume(Coroutine.Wait.EndOfFrame);
            // Queued destroys run here, after the end-of-frame coroutines, so those coroutines
            // still see the object, while Unity destroys before rendering and so before
            // WaitForEndOfFrame resumes.
            foreach (var d in destroyQueue.Where(d => d.Value <= Time.time).ToList())
            {
                destroyQueue.Remove(d);
                if (d.Key) DestroyNow(d.Key);
            }
            Input.EndFrame();
        }
        public static void Run(float seconds)
        {
            // Seconds become whole 60 Hz frames: Run(1.5f) gives 90 frames, Run(0.005f) rounds 0.3
            // down to none; a quit request ends the run early.
            for (int i = 0, n = Mathf.RoundToInt(seconds * 60f); i < n && !QuitRequested; i++) Frame();
        }
        static IEnumerable<MonoBehaviour> Running() { return Live<MonoBehaviour>().Where(mb => mb.enabled && mb.awoken); }
        static void Resume(Coroutine.Wait phase)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done) { coroutines.Remove(c); continue; }
                if (c.Ready(phase)) c.Step();
            }
        }

        // ---- lifecycle ----
        static void Awaken(MonoBehaviour mb)
        {
            if (mb.awoken || mb.destroyed) return;
            mb.awoken = true;
            Call(mb, "Awake", null);
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy && !mb.enableSent)
            {
                mb.enableSent = true;
                Call(mb, "OnEnable", null);
            }
        }
        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && !loading && !cloning && c.gameObject.activeInHierarchy && !IsAsset(c.gameObject)) Awaken(mb);
        }
        internal static void OnActiveChanged(GameObject go, bool nowActive)
        {
            if (loading || cloning || IsAsset(go)) return;
            var changed = new List<GameObject> { go };
            foreach (var child in go.transform.children.ToList()) changed.AddRange(Subtree(child.gameObject, true));
            foreach (var g in changed)
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (nowActive)
                    {
                        if (!mb.awoken) Awaken(mb);
                        else if (mb.enabled && !mb.enableSent) { mb.enableSent = true; Call(mb, "OnEnable", null); }
                    }
                    else
                    {
                        mb.StopAllCoroutines();
                        if (mb.enableSent) { mb.enableSent = false; Call(mb, "OnDisable", null); }
                    }
                }
        }
        internal static void OnBehaviourEnabledChanged(MonoBehaviour mb, bool value)
        {
            if (loading || !mb.awoken || mb.destroyed || !mb.gameObject.activeInHierarchy || IsAsset(mb.gameObject)) return;
            if (value && !mb.enableSent) { mb.enableSent = true; Call(mb, "OnEnable", null); }
            else if (!value && mb.enableSent) { mb.enableSent = false; Call(mb, "OnDisable", null); }
        }
        static List<GameObject> Subtree(GameObject go, bool activeOnly)
        {
            var list = new List<GameObject>();
            if (activeOnly && !go.activeSelf) return list;
            list.Add(go);
            foreach (var child in go.transform.children.ToList()) list.AddRange(Subtree(child.gameObject, activeOnly));
            return list;
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object obj, float delay) { destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }
        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                var all = Subtree(go, false);
                foreach (var g in all) foreach (var mb in g.components.OfType<MonoBehaviour>().ToList()) EndBehaviour(mb);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                foreach (var g in all) { foreach (var c in g.components) c.destroyed = true; g.destroyed = true; objects.Remove(g); }
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
                if (c is MonoBehaviour mb) EndBehaviour(mb);
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }
        static void EndBehaviour(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            mb.StopAllCoroutines();
            if (mb.enableSent) { mb.enableSent = false; Call(mb, "OnDisable", null); }
            if (mb.awoken) Call(mb, "OnDestroy", null);
            mb.destroyed = true;
        }

        // ---- messages ----
        internal static MethodInfo Find(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(All).Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methods[key] = m;
        }
        internal static object Call(object target, string name, object value)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return null;
            var ps = m.GetParameters();
            if (ps.Length == 1 && value == null)
            {
                var better = target.GetType().GetMethods(All | BindingFlags.FlattenHierarchy).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 1);
                if (better != null) m = better;
            }
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                // A plain Object is copied with MemberwiseClone, which shares any referenced lists
                // and class instances with the original, where Unity's Instantiate gives the copy
                // its own serialized data.
                var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy.instanceId = original.instanceId + 1000000 + FrameCount;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject root;
            cloning = true;
            try
            {
                root = CopyTree(source, null, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
                root.name = source.name + "(Clone)";
                root.transform.SetParent(parent, worldStays);
                if (position.HasValue) { root.transform.position = position.Value; root.transform.rotation = rotation.Value; }
            }
            finally { cloning = false; }
            if (root.activeInHierarchy && !IsAsset(root))
                foreach (var g in Subtree(root, true)) foreach (var mb in g.components.OfType<MonoBehaviour>().ToList()) Awaken(mb);
            return map[original];
        }
        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var dst = src.transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            dst.isAsset = false;
            dst.SetActive(src.activeSelf);
            dst.tag = src.tag;
            dst.layer = src.layer;
            map[src] = dst;
            map[src.transform] = dst.transform;
            if (parent != null) { dst.transform.parentT = parent; parent.children.Add(dst.transform); }
            foreach (var c in src.components.Skip(1).ToList()) map[c] = dst.AddComponent(c.GetType());
            foreach (var child in src.transform.children.ToList()) CopyTree(child.gameObject, dst.transform, map);
            return dst;
        }
        internal static RectTransform ToRectTransform(GameObject go)
        {
            if (go.transform is RectTransform r) return r;
            var old = go.transform;
            var rt = new RectTransform { go = go };
            rt.CopyFrom(old);
            rt.parentT = old.parentT;
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
            rt.children.AddRange(old.children);
            foreach (var c in old.children) c.parentT = rt;
            go.components[0] = rt;
            old.destroyed = true;
            return rt;
        }

        // ---- serialized fields ----
        static bool Engineside(Type t) { return t.Assembly == typeof(Engine).Assembly; }
        static IEnumerable<FieldInfo> Serialized(Type type)
        {
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(All))
                {
                    if (f.IsStatic || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (Engineside(t) || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && Serializable(f.FieldType))) yield return f;
                }
        }
        static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && Engineside(t)) || (t.IsDefined(typeof(SerializableAttribute)) && !t.IsAbstract && !t.IsGenericTypeDefinition && !typeof(IDictionary).IsAssignableFrom(t));
        }
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in Serialized(src.GetType())) f.SetValue(dst, Convert(f.GetValue(src), f.FieldType, map, 0));
        }
        static object Convert(object v, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return Blank(type, depth);
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = v.GetType();
            if (t.IsValueType || v is string || v is Delegate || depth > 7) return v;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Convert(a.GetValue(i), t.GetElementType(), map, depth + 1), i);
                return copy;
            }
            if (v is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in list) copy.Add(Convert(item, t.GetGenericArguments()[0], map, depth + 1));
                return copy;
            }
            if (v is IDictionary dict) return Activator.CreateInstance(t, dict);
            if (!Serializable(t) && !Engineside(t)) return v;
            var obj = Activator.CreateInstance(t, true);
            CopyFields(v, obj, map);
            return obj;
        }
        static object Blank(Type type, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (depth < 7 && !typeof(Object).IsAssignableFrom(type) && !Engineside(type) && Serializable(type) && type.IsClass && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var obj = Activator.CreateInstance(type);
                foreach (var f in Serialized(type)) if (f.GetValue(obj) == null) f.SetValue(obj, Blank(f.FieldType, depth + 1));
                return obj;
            }
            return null;
        }

        // Unity's serializer never leaves an array, list, string or serializable class null; the host sets only the references
        // the game needs, and an empty one gets a blank object of the field's type (a game component the scene has one of: that one).
        static void FillFields(Component c, int depth)
        {
            if (c == null || c.destroyed || Engineside(c.GetType())) return;
            bool asset = IsAsset(c.gameObject);
            foreach (var f in Serialized(c.GetType()))
            {
                // A field named through LeaveEmpty, keyed by the component's instance id and the
                // field's declared name, stays null as Unity would leave it.
                if (f.GetValue(c) != null || leftEmpty.Contains(c.GetInstanceID() + "." + f.Name)) continue;
                var blank = Blank(f.FieldType, 0);
                if (blank == null && typeof(Object).IsAssignableFrom(f.FieldType) && depth < 4) blank = BlankObject(c, f, asset, depth);
                if (blank != null) f.SetValue(c, blank);
            }
        }
        static Object BlankObject(Component owner, FieldInfo f, bool asset, int depth)
        {
            var type = f.FieldType;
            if (!Engineside(type))
            {
                if (asset || !typeof(Component).IsAssignableFrom(type)) return null;
                // Game components come from every non-asset object, active or not: Take(2) is
                // enough to tell one match from several, and with none or several the field stays
                // null, as Unity would leave it.
                var found = objects.Where(g => !g.destroyed && !IsAsset(g)).SelectMany(g => g.components).Where(type.IsInstanceOfType).Take(2).ToList();
                return found.Count == 1 ? found[0] : null;
            }
            if (type.IsAbstract) return null;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                // An unset engine reference gets a new child object named after the field, placed
                // under the owner with its local pose kept, or that child's transform or a
                // component added to it; Unity would leave the field null.
                var child = type == typeof(RectTransform) ? new GameObject(f.Name, typeof(RectTransform)) : new GameObject(f.Name);
                child.transform.SetParent(owner.transform, false);
                if (type == typeof(GameObject)) return child;
                return typeof(Transform).IsAssignableFrom(type) ? child.transform : child.AddComponent(type);
            }
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            var obj = (Object)Activator.CreateInstance(type, true);
            obj.name = f.Name;
            return obj;
        }
    }
}

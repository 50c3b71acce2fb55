// Stand-in for the Unity engine: the engine itself, driven by the host and the tests (frames, input, scenes, prefabs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		// PlayerPrefs file (a JSON object key -> value); null: kept in memory only. Read at first use after a Reset.
		public static string PrefsPath;
		// Folder of Resources/<name>.json.
		public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		// The account the sign-in stand-ins log in as; null: none.
		public static string AccountId, AccountName;
		// EventSystem.current.IsPointerOverGameObject answers this.
		public static bool PointerOverUI;
		// Builds the named scene; called at the end of the frame in which Application.LoadLevel was called, after every
		// object not marked DontDestroyOnLoad was destroyed.
		public static Action<string> SceneLoader;
		// Set by Application.Quit.
		public static bool QuitRequested;
		// Every Debug.Log line (it is also written to Console.Out).
		public static event Action<string> Logged;
		// Stand-ins with static state subscribe (in their static constructors) to clear it.
		internal static event Action OnReset;

		// Every GameObject not destroyed (prefabs too), in creation order.
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static string pendingLevel;
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, double>> destroyRequests = new List<KeyValuePair<Object, double>>();
		static List<Action> posted = new List<Action>();
		static readonly object postedLock = new object();
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		public static void Log(string line)
		{
			Console.Out.WriteLine(line);
			Action<string> logged = Logged;
			if (logged != null) {
				logged(line);
			}
		}

		// Thread-safe: runs action on the frame loop at the start of the next frame.
		public static void Post(Action action)
		{
			lock (postedLock) {
				posted.Add(action);
			}
		}

		public static void Frame(float deltaTime = 1f / 30f)
		{
			Time.deltaTime = deltaTime;
			Time.m_Time += deltaTime;
			Time.frameCount++;

			List<Action> actions;
			lock (postedLock) {
				actions = posted;
				posted = new List<Action>();
			}
			foreach (Action action in actions) {
				try {
					action();
				} catch (Exception e) {
					LogException(e);
				}
			}

			// Awake/OnEnable of what became live.
			foreach (GameObject go in objects.ToArray()) {
				if ((object)go.transform.m_Parent == null) {
					Refresh(go);
				}
			}

			foreach (Behaviour b in LiveBehaviours()) {
				if (!b.started && !b.destroyed && b.enabled && b.enabledCalled && b.gameObject.IsLive) {
					b.started = true;
					Send(b, "Start");
				}
			}

			List<Behaviour> updates = new List<Behaviour>();
			foreach (Behaviour b in LiveBehaviours()) {
				if (b.started && b.enabled && FindMessage(b.GetType(), "Update") != null) {
					updates.Add(b);
				}
			}
			foreach (Behaviour b in updates) {
				if (!b.destroyed && b.enabled && b.gameObject.IsLive) {
					Send(b, "Update");
				}
			}

			StepCoroutines();
			ProcessDestroyRequests();

			if (pendingLevel != null) {
				string level = pendingLevel;
				pendingLevel = null;
				foreach (GameObject go in objects.ToArray()) {
					if (!go.destroyed && (object)go.transform.m_Parent == null && !go.dontDestroyOnLoad && !go.isPrefab) {
						DestroyNow(go);
					}
				}
				Application.loadedLevelName = level;
				if (SceneLoader != null) {
					SceneLoader(level);
				}
			}

			Input.EndFrame();
		}

		// Destroys every object (DontDestroyOnLoad ones and prefabs too), clears queues, input, time, prefs cache.
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) {
				if ((object)go.transform.m_Parent == null) {
					DestroyNow(go);
				}
			}
			foreach (GameObject go in objects.ToArray()) {
				DestroyNow(go);
			}
			objects.Clear();
			coroutines.Clear();
			destroyRequests.Clear();
			lock (postedLock) {
				posted.Clear();
			}
			pendingLevel = null;
			Application.loadedLevelName = "";
			Input.Reset();
			PointerOverUI = false;
			Time.deltaTime = 0f;
			Time.m_Time = 0;
			Time.frameCount = 0;
			PlayerPrefs.ClearCache();
			QuitRequested = false;
			Action onReset = OnReset;
			if (onReset != null) {
				onReset();
			}
		}

		// An asset: it and its children never get messages, are never found, never hit; Instantiate makes live copies.
		public static GameObject NewPrefab(string name)
		{
			GameObject go = new GameObject(name);
			go.isPrefab = true;
			return go;
		}

		// A screen point; the camera maps screen (x, y) to world (x, z = y).
		public static void SetMousePosition(float x, float y)
		{
			Input.m_MousePosition = new Vector3(x, y, 0f);
		}

		// A change makes GetMouseButtonDown(0)/Up(0) true during the next frame only.
		public static void SetMouseButton(bool pressed)
		{
			if (pressed == Input.mouseHeld) {
				return;
			}
			Input.mouseHeld = pressed;
			if (pressed) {
				Input.mouseDown = true;
			} else {
				Input.mouseUp = true;
			}
		}

		// GetKeyDown(key) true during the next frame only.
		public static void PressKey(KeyCode key)
		{
			Input.keysPressed.Add(key);
		}

		// The open TouchScreenKeyboard gets text and is done; false when none is open.
		public static bool TypeIntoKeyboard(string text)
		{
			return TouchScreenKeyboard.Finish(text);
		}

		// ---- lifecycle ----

		static List<Behaviour> LiveBehaviours()
		{
			List<Behaviour> list = new List<Behaviour>();
			foreach (GameObject go in objects.ToArray()) {
				if (go.IsLive) {
					foreach (Component c in go.components) {
						if (c is Behaviour) {
							list.Add((Behaviour)c);
						}
					}
				}
			}
			return list;
		}

		// Brings the messages of go and its children up to date with their state (live, enabled).
		internal static void Refresh(GameObject go)
		{
			if (go.destroyed) {
				return;
			}
			foreach (Component c in go.components.ToArray()) {
				UpdateComponent(c);
			}
			foreach (Transform child in go.transform.children.ToArray()) {
				Refresh(child.gameObject);
			}
		}

		// Awake once it is first live; OnEnable/OnDisable as it becomes live and enabled or stops being so.
		internal static void UpdateComponent(Component c)
		{
			if (c.destroyed || (object)c.gameObject == null) {
				return;
			}
			if (!c.gameObject.IsLive) {
				StopCoroutines(c);
				if (c.enabledCalled) {
					c.enabledCalled = false;
					Send(c, "OnDisable");
				}
				return;
			}
			if (!c.awoken) {
				c.awoken = true;
				Send(c, "Awake");
				if (c.destroyed || !c.gameObject.IsLive) {
					return;
				}
			}
			bool enabled = !(c is Behaviour) || ((Behaviour)c).enabled;
			if (enabled && !c.enabledCalled) {
				c.enabledCalled = true;
				Send(c, "OnEnable");
			} else if (!enabled && c.enabledCalled) {
				c.enabledCalled = false;
				Send(c, "OnDisable");
			}
		}

		// A message by name: the most derived parameterless method, any visibility (virtual calls stay virtual).
		static MethodInfo FindMessage(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			MethodInfo method;
			if (!messages.TryGetValue(key, out method)) {
				for (Type t = type; t != null && method == null; t = t.BaseType) {
					method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
						null, Type.EmptyTypes, null);
				}
				messages[key] = method;
			}
			return method;
		}

		// As Unity, an exception in a message is logged and the frame goes on.
		static void Send(Component c, string name)
		{
			MethodInfo method = FindMessage(c.GetType(), name);
			if (method == null) {
				return;
			}
			try {
				object result = method.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
				if (name == "Start" && result is IEnumerator && c is MonoBehaviour) {
					((MonoBehaviour)c).StartCoroutine((IEnumerator)result);
				}
			} catch (Exception e) {
				LogException(e);
			}
		}

		internal static void LogException(Exception e)
		{
			Log("Exception: " + e);
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine();
			co.owner = owner;
			co.routine = routine;
			coroutines.Add(co);
			owner.coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			co.lastFrame = Time.frameCount;
			co.waitFor = null;
			co.resumeAt = 0;
			try {
				if (!co.routine.MoveNext()) {
					Finish(co);
					return;
				}
			} catch (Exception e) {
				LogException(e);
				Finish(co);
				return;
			}
			object yielded = co.routine.Current;
			if (yielded is WaitForSeconds) {
				co.resumeAt = Time.m_Time + ((WaitForSeconds)yielded).seconds;
			} else if (yielded is Coroutine) {
				co.waitFor = (Coroutine)yielded;
			} else if (yielded is IEnumerator) {
				co.waitFor = StartCoroutine(co.owner, (IEnumerator)yielded);
			}
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			co.owner.coroutines.Remove(co);
		}

		// null (or anything else) resumes next frame; WaitForSeconds by game time; a Coroutine when it is done.
		static void StepCoroutines()
		{
			foreach (Coroutine co in coroutines.ToArray()) {
				if (co.done || co.lastFrame == Time.frameCount) {
					continue;
				}
				if (co.owner.destroyed || !co.owner.gameObject.IsLive) {
					Finish(co);
					continue;
				}
				if ((co.waitFor != null && !co.waitFor.done) || Time.m_Time < co.resumeAt) {
					continue;
				}
				Step(co);
			}
			coroutines.RemoveAll(co => co.done);
		}

		static void StopCoroutines(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null && mb.coroutines.Count > 0) {
				mb.StopAllCoroutines();
			}
		}

		// ---- destruction ----

		internal static void RequestDestroy(Object obj, float t)
		{
			if (obj == null) {
				return;
			}
			destroyRequests.Add(new KeyValuePair<Object, double>(obj, Time.m_Time + t));
		}

		static void ProcessDestroyRequests()
		{
			while (true) {
				int i = destroyRequests.FindIndex(r => r.Value <= Time.m_Time);
				if (i < 0) {
					return;
				}
				Object obj = destroyRequests[i].Key;
				destroyRequests.RemoveAt(i);
				DestroyNow(obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.destroyed) {
				return;
			}
			if (obj is GameObject) {
				DestroyGameObject((GameObject)obj);
			} else if (obj is Component) {
				DestroyComponent((Component)obj);
			} else {
				obj.destroyed = true;
			}
		}

		// OnDisable of the whole hierarchy, then OnDestroy of what was awoken; then it is gone (== null).
		static void DestroyGameObject(GameObject root)
		{
			List<GameObject> all = new List<GameObject>();
			Collect(root, all);
			foreach (GameObject go in all) {
				go.destroying = true;
			}
			foreach (GameObject go in all) {
				foreach (Component c in go.components.ToArray()) {
					StopCoroutines(c);
					if (c.enabledCalled) {
						c.enabledCalled = false;
						Send(c, "OnDisable");
					}
				}
			}
			foreach (GameObject go in all) {
				foreach (Component c in go.components.ToArray()) {
					if (c.awoken && !c.destroyed) {
						Send(c, "OnDestroy");
					}
					c.destroyed = true;
				}
				go.destroyed = true;
				objects.Remove(go);
			}
			Transform parent = root.transform.m_Parent;
			if ((object)parent != null) {
				parent.children.Remove(root.transform);
				root.transform.m_Parent = null;
			}
		}

		static void Collect(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (Transform child in go.transform.children) {
				Collect(child.gameObject, all);
			}
		}

		static void DestroyComponent(Component c)
		{
			if (c is Transform) {
				Debug.LogError("Can't destroy Transform component of '" + c.name + "'.");
				return;
			}
			StopCoroutines(c);
			if (c.enabledCalled) {
				c.enabledCalled = false;
				Send(c, "OnDisable");
			}
			if (c.awoken) {
				Send(c, "OnDestroy");
			}
			c.destroyed = true;
			c.gameObject.components.Remove(c);
		}

		// ---- Instantiate ----

		// A deep copy of the hierarchy; references inside it point to the copies. Returns the copy of original.
		internal static Object Instantiate(Object original)
		{
			GameObject source = original as GameObject;
			if ((object)source == null && original is Component) {
				source = ((Component)original).gameObject;
			}
			if (original == null || source == null) {
				throw new ArgumentException("The Object you want to instantiate is null, destroyed, or not a GameObject or a component.");
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CloneHierarchy(source, null, map);
			foreach (KeyValuePair<Object, Object> pair in map) {
				if (pair.Key is Component) {
					CopyFields((Component)pair.Key, (Component)pair.Value, map);
				}
			}
			copy.name = source.name + "(Clone)";
			copy.transform.localPosition = source.transform.position;
			copy.transform.localEulerAngles = source.transform.eulerAngles;
			Refresh(copy);
			return map[original];
		}

		static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name, false);
			go.m_ActiveSelf = source.activeSelf;
			map[source] = go;
			foreach (Component c in source.components) {
				// Made as a new object: its field initializers run.
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_GameObject = go;
				go.components.Add(copy);
				if (copy is Transform) {
					go.m_Transform = (Transform)copy;
				}
				map[c] = copy;
			}
			if ((object)parent != null) {
				go.m_Transform.m_Parent = parent;
				parent.children.Add(go.m_Transform);
			}
			foreach (Transform child in source.transform.children) {
				CloneHierarchy(child.gameObject, go.m_Transform, map);
			}
			return go;
		}

		// Public and [SerializeField] fields of game scripts, all fields of the engine's own types ([NonSerialized] ones aside).
		static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
		{
			Assembly engine = typeof(Engine).Assembly;
			for (Type t = source.GetType(); t != typeof(Component); t = t.BaseType) {
				bool engineType = t.Assembly == engine;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsDefined(typeof(NonSerializedAttribute), false)) {
						continue;
					}
					if (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) {
						continue;
					}
					f.SetValue(copy, CopyValue(f.GetValue(source), map));
				}
			}
		}

		// Objects of the hierarchy → their copies; arrays and lists → new ones; a UnityEvent → a fresh empty one.
		static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			if (value == null) {
				return null;
			}
			Object obj = value as Object;
			if ((object)obj != null) {
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			if (value is Events.UnityEventBase) {
				return Activator.CreateInstance(value.GetType(), true);
			}
			Array array = value as Array;
			if (array != null) {
				Array copy = (Array)array.Clone();
				if (array.Rank == 1 && !array.GetType().GetElementType().IsValueType) {
					for (int i = 0; i < array.Length; ++i) {
						copy.SetValue(CopyValue(array.GetValue(i), map), i);
					}
				}
				return copy;
			}
			Type type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) {
					copy.Add(CopyValue(item, map));
				}
				return copy;
			}
			return value;
		}
	}
}

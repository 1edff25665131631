// Stand-in for the Unity engine: the player loop that Unity runs and the start program (player/) and the
// tests drive here. It calls the MonoBehaviours' Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
// OnDestroy and OnApplicationQuit (found by reflection, private ones too), resumes coroutines, destroys
// what Destroy queued, loads scenes (the scene registry says which component a scene's root object has)
// and fills the references a scene would have set with blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		sealed class Callbacks
		{
			public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
		}

		static readonly Dictionary<Type, Callbacks> s_callbacks = new Dictionary<Type, Callbacks>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<KeyValuePair<string, LoadSceneMode>> s_sceneLoads = new List<KeyValuePair<string, LoadSceneMode>>();
		static readonly List<KeyValuePair<string, Type>> s_scenes = new List<KeyValuePair<string, Type>>();
		static int s_silent;
		static bool s_quitting;

		/// <summary>Seconds of game time that one frame lasts (Time.deltaTime).</summary>
		public static float frameTime = 1f / 30f;

		/// <summary>True once Application.Quit was called; Run stops at the end of that frame.</summary>
		public static bool quitRequested { get; internal set; }

		// ---- driver ----

		/// <summary>Says which component the root object of the scene named p_name has.</summary>
		public static void RegisterScene(string p_name, Type p_sceneComponent)
		{
			s_scenes.RemoveAll(s => s.Key == p_name);
			s_scenes.Add(new KeyValuePair<string, Type>(p_name, p_sceneComponent));
		}

		/// <summary>Sets Application.dataPath, persistentDataPath and streamingAssetsPath (default: dataPath/StreamingAssets).</summary>
		public static void SetPaths(string p_dataPath, string p_persistentDataPath, string p_streamingAssetsPath = null)
		{
			Application.s_dataPath = p_dataPath;
			Application.s_persistentDataPath = p_persistentDataPath;
			Application.s_streamingAssetsPath = p_streamingAssetsPath;
		}

		/// <summary>Runs frames until Application.Quit or p_maxFrames frames, each lasting frameTime of real time (so replies of the network and of threads arrive as on a device); returns the frames run.</summary>
		public static int Run(int p_maxFrames)
		{
			int l_frames = 0;
			var l_clock = System.Diagnostics.Stopwatch.StartNew();
			while (!quitRequested && l_frames < p_maxFrames)
			{
				RunFrame();
				l_frames++;
				int l_ahead = (int)(l_frames * frameTime * 1000f - l_clock.ElapsedMilliseconds);
				if (l_ahead > 0) System.Threading.Thread.Sleep(l_ahead);
			}
			return l_frames;
		}

		/// <summary>One frame: Start, Update, coroutines, LateUpdate, scene loads, queued Destroy.</summary>
		public static void RunFrame()
		{
			Time.Advance(frameTime);
			foreach (MonoBehaviour l_mb in s_behaviours.ToArray())
				if (!l_mb._started && l_mb.isActiveAndEnabled) CallStart(l_mb);
			foreach (MonoBehaviour l_mb in s_behaviours.ToArray())
				if (l_mb._started && l_mb.isActiveAndEnabled) Call(l_mb, Get(l_mb).Update);
			foreach (Coroutine l_c in s_coroutines.ToArray())
				if (!l_c._done && l_c.Ready()) Step(l_c);
			foreach (MonoBehaviour l_mb in s_behaviours.ToArray())
				if (l_mb._started && l_mb.isActiveAndEnabled) Call(l_mb, Get(l_mb).LateUpdate);
			ProcessSceneLoads();
			ProcessDestroyQueue();
			if (quitRequested && !s_quitting)
			{
				s_quitting = true;
				foreach (MonoBehaviour l_mb in s_behaviours.ToArray())
					Call(l_mb, Get(l_mb).OnApplicationQuit);
			}
		}

		/// <summary>Destroys every object, clears time, the quit request and the queues (for tests). The scene registry stays.</summary>
		public static void Reset()
		{
			s_silent++;
			try
			{
				foreach (GameObject l_go in GameObject.s_all.ToArray()) MarkDestroyed(l_go);
			}
			finally { s_silent--; }
			GameObject.s_all.Clear();
			s_behaviours.Clear();
			s_coroutines.Clear();
			s_destroyQueue.Clear();
			s_sceneLoads.Clear();
			quitRequested = false;
			s_quitting = false;
			Time.Reset();
			AudioListener.volume = 1f;
			SceneManager.s_activeScene = new Scene("", -1);
		}

		/// <summary>Creates a root object with a T, as a scene load does: its references are blank placeholders.</summary>
		public static T CreateSceneObject<T>() where T : Component
		{
			return (T)CreateSceneObject(typeof(T));
		}

		public static Component CreateSceneObject(Type p_type)
		{
			Component l_root = Build(p_type);
			l_root.gameObject.ActivateCreated();
			return l_root;
		}

		/// <summary>A prefab asset (what Resources.Load gives): built as a scene object is, but outside the scene; only its copies live.</summary>
		internal static GameObject CreatePrefab(Type p_type)
		{
			GameObject l_prefab = Build(p_type).gameObject;
			foreach (GameObject l_go in l_prefab.Walk(true).ToArray()) GameObject.s_all.Remove(l_go);
			return l_prefab;
		}

		static Component Build(Type p_type)
		{
			s_silent++;
			try
			{
				var l_go = new GameObject(p_type.Name);
				Component l_root = l_go.AddComponent(p_type);
				var l_perType = new Dictionary<Type, Component>();
				l_perType[p_type] = l_root;
				FillPlaceholders(l_root, l_root.transform, l_perType);
				return l_root;
			}
			finally { s_silent--; }
		}

		// ---- placeholders ----
		static void FillPlaceholders(Component p_component, Transform p_sceneRoot, Dictionary<Type, Component> p_perType)
		{
			var l_named = new HashSet<Type>();
			for (Type l_t = p_component.GetType(); l_t != null && l_t.Assembly != typeof(Object).Assembly; l_t = l_t.BaseType)
			{
				foreach (FieldInfo l_f in l_t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!ObjectCopier.IsSerialized(l_f) || l_f.GetValue(p_component) != null) continue;
					Type l_ft = l_f.FieldType;
					object l_value = null;
					if (l_ft == typeof(GameObject))
						l_value = Placeholder(l_f.Name, typeof(Transform), p_component.transform).gameObject;
					else if (typeof(Component).IsAssignableFrom(l_ft) && !l_ft.IsAbstract)
					{
						if (l_ft.Assembly == typeof(Object).Assembly) // the one it requires, or a child of its own
							l_value = Requires(p_component.GetType(), l_ft) ? p_component.GetComponent(l_ft) : Placeholder(l_f.Name, l_ft, p_component.transform);
						else // a component that names two objects of one type names two objects
							l_value = SceneInstance(l_ft, p_sceneRoot, p_perType, !l_named.Add(l_ft));
					}
					else if (l_ft == typeof(AnimationCurve))
						l_value = new AnimationCurve();
					else if (l_ft.IsArray || l_ft.IsGenericType && l_ft.GetGenericTypeDefinition() == typeof(List<>))
					{
						// Empty, but a list of an abstract game component holds one of each of its kinds.
						Type l_et = l_ft.IsArray ? l_ft.GetElementType() : l_ft.GetGenericArguments()[0];
						Type[] l_kinds = l_et.IsAbstract && typeof(Component).IsAssignableFrom(l_et) && l_et.Assembly != typeof(Object).Assembly
							? l_et.Assembly.GetTypes().Where(t => !t.IsAbstract && !t.ContainsGenericParameters && l_et.IsAssignableFrom(t)).ToArray()
							: Type.EmptyTypes;
						Array l_items = Array.CreateInstance(l_et, l_kinds.Length);
						for (int i = 0; i < l_kinds.Length; i++)
							l_items.SetValue(SceneInstance(l_kinds[i], p_sceneRoot, p_perType), i);
						l_value = l_ft.IsArray ? l_items : Activator.CreateInstance(l_ft, l_items);
					}
					if (l_value != null) l_f.SetValue(p_component, l_value);
				}
			}
		}

		// The scene's one instance of a game component type (or, p_own, one more), its own references filled the same way.
		static Component SceneInstance(Type p_type, Transform p_sceneRoot, Dictionary<Type, Component> p_perType, bool p_own = false)
		{
			if (!p_own && p_perType.TryGetValue(p_type, out Component l_existing))
				return l_existing;
			Component l_new = Placeholder(p_type.Name, p_type, p_sceneRoot);
			if (!p_own) p_perType[p_type] = l_new;
			FillPlaceholders(l_new, p_sceneRoot, p_perType);
			return l_new;
		}

		static bool Requires(Type p_type, Type p_required)
		{
			return p_type.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>().Any(r => r.m_Type0 == p_required || r.m_Type1 == p_required || r.m_Type2 == p_required);
		}

		static Component Placeholder(string p_name, Type p_type, Transform p_parent)
		{
			// A RectTransform, as a scene's UI objects have: it serves as a plain Transform too.
			var l_go = new GameObject(p_name, typeof(RectTransform), true) { _placeholder = true };
			l_go.transform.AttachTo(p_parent);
			return typeof(Transform).IsAssignableFrom(p_type) ? l_go.transform : l_go.AddComponent(p_type);
		}

		// ---- scenes ----
		internal static void QueueSceneLoad(string p_name, LoadSceneMode p_mode)
		{
			s_sceneLoads.Add(new KeyValuePair<string, LoadSceneMode>(p_name, p_mode));
		}

		static void ProcessSceneLoads()
		{
			while (s_sceneLoads.Count > 0)
			{
				var l_load = s_sceneLoads[0];
				s_sceneLoads.RemoveAt(0);
				int l_index = s_scenes.FindIndex(s => s.Key == l_load.Key);
				if (l_index < 0)
				{
					Debug.LogError("Scene '" + l_load.Key + "' couldn't be loaded because it has not been added to the build settings");
					continue;
				}
				if (l_load.Value == LoadSceneMode.Single)
				{
					foreach (GameObject l_go in GameObject.s_all.ToArray())
						if (!l_go._destroyed && l_go.transform.parent == null && !l_go._dontDestroyOnLoad) l_go.DestroyNow();
					s_coroutines.RemoveAll(c => c._done);
					Time.LevelLoaded();
					SceneManager.s_activeScene = new Scene(l_load.Key, l_index);
				}
				Component l_root = CreateSceneObject(s_scenes[l_index].Value);
				l_root.name = l_load.Key;
			}
		}

		// ---- lifecycle ----
		static Callbacks Get(MonoBehaviour p_mb)
		{
			Type l_type = p_mb.GetType();
			if (s_callbacks.TryGetValue(l_type, out Callbacks l_cb)) return l_cb;
			l_cb = new Callbacks();
			foreach (FieldInfo l_f in typeof(Callbacks).GetFields())
				l_f.SetValue(l_cb, FindMethod(l_type, l_f.Name));
			s_callbacks[l_type] = l_cb;
			return l_cb;
		}

		static MethodInfo FindMethod(Type p_type, string p_name)
		{
			for (Type l_t = p_type; l_t != null && l_t != typeof(MonoBehaviour); l_t = l_t.BaseType)
			{
				MethodInfo l_m = l_t.GetMethod(p_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (l_m != null) return l_m;
			}
			return null;
		}

		static object Call(MonoBehaviour p_mb, MethodInfo p_method)
		{
			if (p_method == null) return null;
			try
			{
				return p_method.Invoke(p_mb, null);
			}
			catch (TargetInvocationException l_e)
			{
				Debug.LogException(l_e.InnerException ?? l_e);
				return null;
			}
		}

		static void CallStart(MonoBehaviour p_mb)
		{
			p_mb._started = true;
			if (Call(p_mb, Get(p_mb).Start) is IEnumerator l_routine) StartCoroutine(p_mb, l_routine, null);
		}

		internal static void ComponentAdded(Component p_component)
		{
			if (s_silent > 0 || !(p_component is MonoBehaviour l_mb) || !l_mb.gameObject.activeInHierarchy) return;
			Awaken(l_mb);
			if (l_mb._enabled && !l_mb._destroyed) Enable(l_mb);
		}

		static void Awaken(MonoBehaviour p_mb)
		{
			if (p_mb._awoken) return;
			p_mb._awoken = true;
			s_behaviours.Add(p_mb);
			Call(p_mb, Get(p_mb).Awake);
		}

		static void Enable(MonoBehaviour p_mb)
		{
			if (p_mb._onEnabled) return;
			p_mb._onEnabled = true;
			Call(p_mb, Get(p_mb).OnEnable);
		}

		static void Disable(MonoBehaviour p_mb)
		{
			if (!p_mb._onEnabled) return;
			p_mb._onEnabled = false;
			Call(p_mb, Get(p_mb).OnDisable);
		}

		internal static void ActivationChanged(GameObject p_go, bool p_active)
		{
			if (s_silent > 0) return;
			if (p_active)
			{
				foreach (GameObject l_go in p_go.Walk(false).ToArray())
					foreach (MonoBehaviour l_mb in l_go._components.OfType<MonoBehaviour>().ToArray())
					{
						if (l_mb._destroyed || !l_go.activeInHierarchy) continue;
						Awaken(l_mb);
						if (l_mb._enabled && !l_mb._destroyed && l_go.activeInHierarchy) Enable(l_mb);
					}
			}
			else
			{
				foreach (GameObject l_go in p_go.Walk(true).ToArray())
					foreach (MonoBehaviour l_mb in l_go._components.OfType<MonoBehaviour>().ToArray())
					{
						StopCoroutines(l_mb, c => true);
						Disable(l_mb);
					}
			}
		}

		internal static void EnabledChanged(Behaviour p_behaviour, bool p_enabled)
		{
			if (s_silent > 0 || !(p_behaviour is MonoBehaviour l_mb)) return;
			if (p_enabled)
			{
				Awaken(l_mb);
				Enable(l_mb);
			}
			else Disable(l_mb);
		}

		// ---- destroy ----
		internal static void QueueDestroy(Object p_object, float p_delay)
		{
			s_destroyQueue.Add(new KeyValuePair<Object, float>(p_object, Time.time + p_delay));
		}

		static void ProcessDestroyQueue()
		{
			foreach (var l_entry in s_destroyQueue.ToArray())
			{
				if (l_entry.Value > Time.time) continue;
				s_destroyQueue.Remove(l_entry);
				if (l_entry.Key) l_entry.Key.DestroyNow();
			}
		}

		internal static void DestroyGameObject(GameObject p_go)
		{
			GameObject[] l_all = p_go.Walk(true).ToArray();
			MonoBehaviour[] l_behaviours = l_all.SelectMany(g => g._components.OfType<MonoBehaviour>()).ToArray();
			foreach (MonoBehaviour l_mb in l_behaviours)
			{
				StopCoroutines(l_mb, c => true);
				Disable(l_mb);
			}
			foreach (MonoBehaviour l_mb in l_behaviours)
				if (l_mb._awoken && !l_mb._destroyed) Call(l_mb, Get(l_mb).OnDestroy);
			p_go.transform.AttachTo(null);
			foreach (GameObject l_go in l_all) MarkDestroyed(l_go);
		}

		static void MarkDestroyed(GameObject p_go)
		{
			foreach (Component l_c in p_go._components)
			{
				l_c._destroyed = true;
				if (l_c is MonoBehaviour l_mb) s_behaviours.Remove(l_mb);
			}
			p_go._destroyed = true;
			GameObject.s_all.Remove(p_go);
		}

		internal static void DestroyComponent(Component p_component)
		{
			if (p_component is MonoBehaviour l_mb)
			{
				StopCoroutines(l_mb, c => true);
				Disable(l_mb);
				if (l_mb._awoken) Call(l_mb, Get(l_mb).OnDestroy);
				s_behaviours.Remove(l_mb);
			}
			p_component._destroyed = true;
			p_component.gameObject._components.Remove(p_component);
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour p_owner, IEnumerator p_routine, string p_methodName)
		{
			var l_c = new Coroutine(p_owner, p_routine);
			l_c._methodName = p_methodName;
			s_coroutines.Add(l_c);
			Step(l_c);
			return l_c;
		}

		internal static void StopCoroutines(MonoBehaviour p_owner, Func<Coroutine, bool> p_which)
		{
			foreach (Coroutine l_c in s_coroutines.ToArray())
				if (l_c._owner == p_owner && !l_c._done && p_which(l_c)) Finish(l_c, false);
		}

		// Runs the coroutine until its next wait (a nested IEnumerator runs inside it).
		static void Step(Coroutine p_c)
		{
			while (!p_c._done)
			{
				IEnumerator l_top = p_c._stack.Peek();
				bool l_more;
				try
				{
					l_more = l_top.MoveNext();
				}
				catch (Exception l_e)
				{
					Debug.LogException(l_e);
					Finish(p_c, true);
					return;
				}
				if (p_c._done) return;
				if (!l_more)
				{
					p_c._stack.Pop();
					if (p_c._stack.Count == 0) Finish(p_c, true);
					continue;
				}
				object l_yielded = l_top.Current;
				if (l_yielded is IEnumerator l_nested)
				{
					p_c._stack.Push(l_nested);
					continue;
				}
				p_c.Wait(l_yielded);
				return;
			}
		}

		static void Finish(Coroutine p_c, bool p_resumeWaiting)
		{
			p_c._done = true;
			s_coroutines.Remove(p_c);
			if (!p_resumeWaiting) return;
			foreach (Coroutine l_waiting in s_coroutines.ToArray())
				if (!l_waiting._done && l_waiting._waitingFor == p_c) Step(l_waiting);
		}
	}
}

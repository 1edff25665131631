// Stand-in for the Unity engine: GameObject, a named node of the hierarchy with its components,
// active state and layer. Activation runs the components' lifecycle (Awake, OnEnable, OnDisable).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_all = new List<GameObject>();

		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal bool _dontDestroyOnLoad;
		// A blank object that stands for one of a scene's: it holds whatever engine component is asked of it.
		internal bool _placeholder;
		Transform _transform;

		public int layer { get; set; }

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, typeof(Transform), false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, components.Any(t => typeof(RectTransform).IsAssignableFrom(t)) ? typeof(RectTransform) : typeof(Transform), false)
		{
			foreach (Type l_t in components)
				if (!typeof(Transform).IsAssignableFrom(l_t)) AddComponent(l_t);
		}

		// p_silent: no lifecycle yet (Instantiate builds first, then activates).
		internal GameObject(string p_name, Type p_transformType, bool p_silent)
		{
			name = p_name;
			s_all.Add(this);
			_transform = (Transform)Activator.CreateInstance(p_transformType, true);
			Attach(_transform);
		}

		public Transform transform
		{
			get { return _transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return _activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform l_t = _transform; l_t != null; l_t = l_t._parent)
					if (!l_t.gameObject._activeSelf) return false;
				return !_destroyed;
			}
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			bool l_wasActive = activeInHierarchy;
			_activeSelf = value;
			bool l_isActive = activeInHierarchy;
			if (l_wasActive != l_isActive) EngineLoop.ActivationChanged(this, l_isActive);
		}

		internal void Attach(Component p_component)
		{
			p_component._gameObject = this;
			if (p_component is Transform l_t)
			{
				_transform = l_t;
				int l_index = _components.FindIndex(c => c is Transform);
				if (l_index >= 0) _components[l_index] = l_t; else _components.Insert(0, l_t);
			}
			else _components.Add(p_component);
		}

		// Runs the lifecycle of a hierarchy that was built silently (Instantiate, scene objects).
		internal void ActivateCreated()
		{
			if (activeInHierarchy) EngineLoop.ActivationChanged(this, true);
		}

		// ---- components ----
		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent l_req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type l_t in new[] { l_req.m_Type0, l_req.m_Type1, l_req.m_Type2 })
					if (l_t != null && GetComponent(l_t) == null) AddComponent(l_t);
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType.IsInstanceOfType(_transform)) return _transform;
				Transform l_new = (Transform)Activator.CreateInstance(componentType, true);
				_transform.MoveTo(l_new);
				Attach(l_new);
				return l_new;
			}
			// Nothing here checks DisallowMultipleComponent, so a second copy of such a component
			// is added. Unity refuses that and returns null.
			Component l_component = (Component)Activator.CreateInstance(componentType, true);
			Attach(l_component);
			EngineLoop.ComponentAdded(l_component);
			return l_component;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component l_c in _components)
				if (type.IsInstanceOfType(l_c) && !l_c._destroyed) return l_c;
			// Only in this stub does a lookup add a component: a placeholder object creates the
			// missing engine component on first request. Unity's GetComponent never adds one and
			// gives null.
			if (_placeholder && type.Assembly == typeof(Object).Assembly && !type.IsAbstract && typeof(Component).IsAssignableFrom(type) && !typeof(Transform).IsAssignableFrom(type))
				return AddComponent(type);
			return null;
		}

		public T[] GetComponents<T>()
		{
			return _components.Where(c => c is T && !c._destroyed).Cast<T>().ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return Walk(includeInactive).SelectMany(g => g._components).FirstOrDefault(c => type.IsInstanceOfType(c) && !c._destroyed);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Walk(includeInactive).SelectMany(g => g._components).Where(c => c is T && !c._destroyed).Cast<T>().ToArray();
		}

		// This object and its descendants, depth first (the inactive ones only when asked).
		internal IEnumerable<GameObject> Walk(bool p_includeInactive)
		{
			if (_destroyed || (!p_includeInactive && !activeInHierarchy)) yield break;
			yield return this;
			foreach (Transform l_child in _transform._children.ToArray())
				foreach (GameObject l_go in l_child.gameObject.Walk(p_includeInactive))
					yield return l_go;
		}

		// ---- statics ----
		public static GameObject Find(string name)
		{
			foreach (GameObject l_go in s_all.ToArray())
			{
				if (l_go._destroyed || !l_go.activeInHierarchy) continue;
				if (name.Contains("/"))
				{
					string l_path = name.TrimStart('/');
					int l_slash = l_path.IndexOf('/');
					if (l_go.transform.parent != null || l_go.name != l_path.Substring(0, l_slash)) continue;
					Transform l_found = l_go.transform.Find(l_path.Substring(l_slash + 1));
					if (l_found != null && l_found.gameObject.activeInHierarchy) return l_found.gameObject;
				}
				else if (l_go.name == name) return l_go;
			}
			return null;
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			// No collider is added in this stub, unlike Unity, whose primitives come with one (a
			// MeshCollider for a quad).
			var l_go = new GameObject(type.ToString());
			l_go.AddComponent<MeshFilter>();
			l_go.AddComponent<MeshRenderer>();
			return l_go;
		}

		internal override void DestroyNow()
		{
			if (_destroyed) return;
			EngineLoop.DestroyGameObject(this);
		}
	}

	public enum PrimitiveType
	{
		Quad = 5
	}
}

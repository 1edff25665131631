// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object (name, instance id,
// Instantiate as a copy, Destroy, DontDestroyOnLoad, Find...). A destroyed object compares equal to null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;
		readonly int _instanceId = ++s_nextId;
		string _name = "";
		internal bool _destroyed;

		public virtual string name
		{
			get { return _name; }
			set { _name = value; }
		}

		public int GetInstanceID()
		{
			return _instanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		static bool IsNull(Object p_object)
		{
			return ReferenceEquals(p_object, null) || p_object._destroyed;
		}

		public static bool operator ==(Object p_a, Object p_b)
		{
			bool l_aNull = IsNull(p_a), l_bNull = IsNull(p_b);
			if (l_aNull || l_bNull) return l_aNull && l_bNull;
			return ReferenceEquals(p_a, p_b);
		}

		public static bool operator !=(Object p_a, Object p_b)
		{
			return !(p_a == p_b);
		}

		public static implicit operator bool(Object p_object)
		{
			return !IsNull(p_object);
		}

		public override bool Equals(object p_other)
		{
			if (p_other == null) return IsNull(this);
			return ReferenceEquals(this, p_other);
		}

		public override int GetHashCode()
		{
			return _instanceId;
		}

		// ---- Instantiate ----
		public static Object Instantiate(Object original)
		{
			return Clone(original, null, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Clone(original, parent, false, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, null, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Clone(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Clone(original, parent, false, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Clone(original, null, true, position, rotation);
		}

		static Object Clone(Object p_original, Transform p_parent, bool p_worldStays, Vector3? p_position, Quaternion? p_rotation)
		{
			if (IsNull(p_original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject l_sourceGo = p_original as GameObject ?? (p_original as Component)?.gameObject;
			if (l_sourceGo == null)
			{
				Object l_copy = (Object)p_original.MemberwiseClone();
				l_copy.ResetIdentity();
				ObjectCopier.CopyFields(p_original, l_copy, new Dictionary<Object, Object>());
				return l_copy;
			}
			var l_map = new Dictionary<Object, Object>();
			GameObject l_clone = ObjectCopier.CloneHierarchy(l_sourceGo, l_map);
			l_clone.name = l_sourceGo.name + "(Clone)";
			if (p_parent != null) l_clone.transform.SetParent(p_parent, p_worldStays);
			if (p_position.HasValue) l_clone.transform.position = p_position.Value;
			if (p_rotation.HasValue) l_clone.transform.rotation = p_rotation.Value;
			foreach (var l_pair in l_map)
				if (l_pair.Key is Component) ObjectCopier.CopyFields(l_pair.Key, l_pair.Value, l_map);
			l_clone.ActivateCreated();
			return l_map[p_original];
		}

		// MemberwiseClone keeps the id field: a clone gets its own.
		void ResetIdentity()
		{
			typeof(Object).GetField("_instanceId", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, ++s_nextId);
			_destroyed = false;
		}

		// ---- Destroy ----
		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			EngineLoop.QueueDestroy(obj, t);
		}

		[Obsolete("use Object.Destroy instead.")]
		public static void DestroyObject(Object obj)
		{
			Destroy(obj);
		}

		internal virtual void DestroyNow()
		{
			_destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject l_go = target as GameObject ?? (target as Component)?.gameObject;
			// Here a child object's root is marked. Unity keeps only root GameObjects, or
			// components on them, and for a child it warns and keeps nothing.
			if (l_go != null) l_go.transform.root.gameObject._dontDestroyOnLoad = true;
		}

		// ---- Find ----
		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType(type).FirstOrDefault();
		}

		/// <summary>
		/// Only game objects and their components are searched, so a ScriptableObject instance is
		/// never found here, whereas Unity's FindObjectsOfType returns loaded ones too.
		/// </summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			var l_result = new List<Object>();
			foreach (GameObject l_go in GameObject.s_all.ToArray())
			{
				if (l_go._destroyed || !l_go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(l_go)) l_result.Add(l_go);
				foreach (Component l_c in l_go._components)
					if (type.IsInstanceOfType(l_c) && !(l_c is Behaviour l_b && !l_b.enabled)) l_result.Add(l_c);
			}
			return l_result.ToArray();
		}
	}

	// Copies the fields of a cloned object: references inside the cloned hierarchy point at the clones,
	// lists and arrays are new copies, [Serializable] plain classes are copied deeply.
	static class ObjectCopier
	{
		internal static GameObject CloneHierarchy(GameObject p_source, Dictionary<Object, Object> p_map)
		{
			var l_go = new GameObject(p_source.name, p_source.transform.GetType(), true);
			l_go._activeSelf = p_source._activeSelf;
			l_go.layer = p_source.layer;
			p_map[p_source] = l_go;
			p_map[p_source.transform] = l_go.transform;
			p_source.transform.CopyLocalTo(l_go.transform);
			foreach (Component l_c in p_source._components)
			{
				if (l_c is Transform) continue;
				Component l_new = (Component)Activator.CreateInstance(l_c.GetType(), true);
				l_go.Attach(l_new);
				if (l_c is Behaviour l_b) ((Behaviour)l_new)._enabled = l_b._enabled;
				p_map[l_c] = l_new;
			}
			foreach (Transform l_child in p_source.transform._children)
			{
				GameObject l_childClone = CloneHierarchy(l_child.gameObject, p_map);
				l_childClone.transform.AttachTo(l_go.transform);
			}
			return l_go;
		}

		internal static void CopyFields(object p_source, object p_target, Dictionary<Object, Object> p_map)
		{
			bool l_engine = p_source.GetType().Assembly == typeof(Object).Assembly;
			for (Type l_t = p_source.GetType(); l_t != null && l_t != typeof(object); l_t = l_t.BaseType)
			{
				bool l_engineType = l_t.Assembly == typeof(Object).Assembly;
				if (l_engineType && (l_t == typeof(Object) || l_t == typeof(Component) || l_t == typeof(Behaviour)
					|| l_t == typeof(MonoBehaviour) || l_t == typeof(Transform) || l_t == typeof(RectTransform))) continue;
				foreach (FieldInfo l_f in l_t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!l_engine && !IsSerialized(l_f)) continue;
					l_f.SetValue(p_target, CopyValue(l_f.GetValue(p_source), p_map, 0));
				}
			}
		}

		internal static bool IsSerialized(FieldInfo p_field)
		{
			if (p_field.IsInitOnly || p_field.IsNotSerialized) return false;
			return p_field.IsPublic || p_field.IsDefined(typeof(SerializeField), true);
		}

		static object CopyValue(object p_value, Dictionary<Object, Object> p_map, int p_depth)
		{
			if (p_value == null) return null;
			if (p_value is Object l_obj)
				return p_map.TryGetValue(l_obj, out Object l_mapped) ? l_mapped : l_obj;
			Type l_type = p_value.GetType();
			if (l_type.IsPrimitive || l_type.IsEnum || p_value is string || p_depth > 8) return p_value;
			if (p_value is Array l_array)
			{
				Array l_newArray = Array.CreateInstance(l_type.GetElementType(), l_array.Length);
				for (int i = 0; i < l_array.Length; i++) l_newArray.SetValue(CopyValue(l_array.GetValue(i), p_map, p_depth + 1), i);
				return l_newArray;
			}
			if (l_type.IsGenericType && l_type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l_newList = (IList)Activator.CreateInstance(l_type);
				foreach (object l_item in (IList)p_value) l_newList.Add(CopyValue(l_item, p_map, p_depth + 1));
				return l_newList;
			}
			if (!l_type.IsValueType && l_type.IsSerializable && !(p_value is Delegate) && l_type.GetConstructor(Type.EmptyTypes) != null
				&& l_type.Assembly != typeof(object).Assembly)
			{
				object l_copy = Activator.CreateInstance(l_type);
				for (Type l_t = l_type; l_t != null && l_t != typeof(object); l_t = l_t.BaseType)
					foreach (FieldInfo l_f in l_t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (IsSerialized(l_f)) l_f.SetValue(l_copy, CopyValue(l_f.GetValue(p_value), p_map, p_depth + 1));
				return l_copy;
			}
			// Any other reference value, such as a Dictionary or a type with no parameterless
			// constructor, ends up shared between source and clone in this stub. Unity does not
			// serialize a Dictionary field, so its clone keeps whatever its own field initializer
			// set.
			return p_value;
		}
	}

	public class ScriptableObject : Object
	{
	}
}

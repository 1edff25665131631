// Stand-in for the Unity engine: Transform (position, rotation and scale in a parent/child hierarchy,
// with the world values worked out through the parents) and RectTransform (the UI layout rectangle).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		Vector3 _localPosition;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = Vector3.one;

		protected Transform()
		{
		}

		// ---- hierarchy ----
		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		internal Transform root
		{
			get { Transform l_t = this; while (l_t._parent != null) l_t = l_t._parent; return l_t; }
		}

		public int childCount
		{
			get { return _children.Count; }
		}

		public Transform GetChild(int index)
		{
			return _children[index];
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == _parent) return;
			Vector3 l_position = position;
			Quaternion l_rotation = rotation;
			Vector3 l_scale = lossyScale;
			bool l_wasActive = gameObject.activeInHierarchy;
			AttachTo(parent);
			if (worldPositionStays)
			{
				position = l_position;
				rotation = l_rotation;
				Vector3 l_parentScale = _parent != null ? _parent.lossyScale : Vector3.one;
				localScale = new Vector3(Div(l_scale.x, l_parentScale.x), Div(l_scale.y, l_parentScale.y), Div(l_scale.z, l_parentScale.z));
			}
			bool l_isActive = gameObject.activeInHierarchy;
			if (l_wasActive != l_isActive) EngineLoop.ActivationChanged(gameObject, l_isActive);
		}

		// Moves this node under p_parent (last child), world values not kept.
		internal void AttachTo(Transform p_parent)
		{
			_parent?._children.Remove(this);
			_parent = p_parent;
			_parent?._children.Add(this);
		}

		// Hands hierarchy and local values to the transform that replaces this one (a RectTransform).
		internal void MoveTo(Transform p_new)
		{
			CopyLocalTo(p_new);
			if (_parent != null) _parent._children[_parent._children.IndexOf(this)] = p_new;
			p_new._parent = _parent;
			p_new._children.AddRange(_children);
			foreach (Transform l_child in _children) l_child._parent = p_new;
			_children.Clear();
			_parent = null;
			_destroyed = true;
		}

		internal virtual void CopyLocalTo(Transform p_target)
		{
			p_target._localPosition = _localPosition;
			p_target._localRotation = _localRotation;
			p_target._localScale = _localScale;
		}

		public Transform Find(string n)
		{
			Transform l_current = this;
			foreach (string l_part in n.Split('/'))
			{
				Transform l_next = null;
				foreach (Transform l_child in l_current._children)
					if (l_child.name == l_part && !l_child._destroyed) { l_next = l_child; break; }
				if (l_next == null) return null;
				l_current = l_next;
			}
			return l_current;
		}

		public int GetSiblingIndex()
		{
			// A root object always reports 0 in this stub, whereas Unity gives its place among the
			// scene's root objects.
			return _parent != null ? _parent._children.IndexOf(this) : 0;
		}

		public void SetSiblingIndex(int index)
		{
			// On a root object this stub does nothing, whereas Unity moves it among the scene's
			// root objects.
			if (_parent == null) return;
			_parent._children.Remove(this);
			_parent._children.Insert(Mathf.Clamp(index, 0, _parent._children.Count), this);
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		// ---- local values ----
		public virtual Vector3 localPosition
		{
			get { return _localPosition; }
			set { _localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return _localRotation; }
			set { _localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return _localScale; }
			set { _localScale = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return _localRotation.eulerAngles; }
			set { _localRotation = Quaternion.Euler(value); }
		}

		// ---- world values ----
		public Vector3 position
		{
			get { return _parent != null ? _parent.TransformPoint(localPosition) : localPosition; }
			set { localPosition = _parent != null ? _parent.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation
		{
			get { return _parent != null ? _parent.rotation * _localRotation : _localRotation; }
			set { _localRotation = _parent != null ? Quaternion.Inverse(_parent.rotation) * value : value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return _parent != null ? Vector3.Scale(_parent.lossyScale, _localScale) : _localScale; }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 l_inParent = localPosition + _localRotation * Vector3.Scale(_localScale, position);
			return _parent != null ? _parent.TransformPoint(l_inParent) : l_inParent;
		}

		public Vector3 TransformPoint(float x, float y, float z)
		{
			return TransformPoint(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 l_inParent = _parent != null ? _parent.InverseTransformPoint(position) : position;
			Vector3 l_local = Quaternion.Inverse(_localRotation) * (l_inParent - localPosition);
			return new Vector3(Div(l_local.x, _localScale.x), Div(l_local.y, _localScale.y), Div(l_local.z, _localScale.z));
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		static float Div(float p_a, float p_b)
		{
			return p_b == 0f ? 0f : p_a / p_b;
		}
	}

	public sealed class RectTransform : Transform
	{
		float _z;

		public Vector2 anchoredPosition { get; set; }
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		RectTransform()
		{
		}

		Rect parentRect
		{
			get { return _parent is RectTransform l_p ? l_p.rect : new Rect(0f, 0f, 0f, 0f); }
		}

		// The point in the parent's space that anchoredPosition is measured from.
		Vector2 anchorReference
		{
			get
			{
				Rect l_p = parentRect;
				return new Vector2(l_p.x + l_p.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x),
					l_p.y + l_p.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
			}
		}

		public override Vector3 localPosition
		{
			get { Vector2 l_ref = anchorReference; return new Vector3(l_ref.x + anchoredPosition.x, l_ref.y + anchoredPosition.y, _z); }
			set { Vector2 l_ref = anchorReference; anchoredPosition = new Vector2(value.x - l_ref.x, value.y - l_ref.y); _z = value.z; }
		}

		public Vector3 anchoredPosition3D
		{
			get { return new Vector3(anchoredPosition.x, anchoredPosition.y, _z); }
			set { anchoredPosition = new Vector2(value.x, value.y); _z = value.z; }
		}

		public Rect rect
		{
			get
			{
				Rect l_p = parentRect;
				Vector2 l_size = new Vector2(sizeDelta.x + l_p.width * (anchorMax.x - anchorMin.x), sizeDelta.y + l_p.height * (anchorMax.y - anchorMin.y));
				return new Rect(-pivot.x * l_size.x, -pivot.y * l_size.y, l_size.x, l_size.y);
			}
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set
			{
				Vector2 l_offset = value - offsetMin;
				sizeDelta -= l_offset;
				anchoredPosition += Vector2.Scale(l_offset, Vector2.one - pivot);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set
			{
				Vector2 l_offset = value - offsetMax;
				sizeDelta += l_offset;
				anchoredPosition += Vector2.Scale(l_offset, pivot);
			}
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect l_r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(l_r.xMin, l_r.yMin, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(l_r.xMin, l_r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(l_r.xMax, l_r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(l_r.xMax, l_r.yMin, 0f));
		}

		internal override void CopyLocalTo(Transform p_target)
		{
			base.CopyLocalTo(p_target);
			if (!(p_target is RectTransform l_t)) return;
			l_t.anchoredPosition = anchoredPosition;
			l_t._z = _z;
			l_t.sizeDelta = sizeDelta;
			l_t.anchorMin = anchorMin;
			l_t.anchorMax = anchorMax;
			l_t.pivot = pivot;
		}
	}
}

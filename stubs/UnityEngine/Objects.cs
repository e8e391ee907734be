// Stand-in for the Unity engine: scene objects, their components, hierarchy and look-ups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int _lastId;
		int _id = ++_lastId;
		internal bool Destroyed;
		public string name;

		public int GetInstanceID() { return _id; }
		public override string ToString() { return name; }

		// As in Unity, a destroyed object compares equal to null and is false as a bool.
		static bool Alive(Object o) { return (object)o != null && !o.Destroyed; }
		public static implicit operator bool(Object o) { return Alive(o); }
		public static bool operator ==(Object a, Object b) { return Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true; }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return _id; }

		// Copies the whole hierarchy of the original with its components; references that point
		// inside that hierarchy are pointed at the copies.
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var copies = new Dictionary<Object, Object>();
			GameObject copy = source.CloneTree(null, copies);
			foreach (Component c in copies.Values.OfType<Component>())
			{
				c.PointAtCopies(copies);
			}
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copies[original];
		}

		public static void DestroyImmediate(Object o)
		{
			if (o is Component c)
			{
				c.Destroyed = true;
				c.gameObject.Components.Remove(c);
			}
			else ((GameObject)o).Destroy();
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return FindObjectsOfType<T>().FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return Engine.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.Components).OfType<T>().ToArray();
		}

		internal Object Clone()
		{
			var copy = (Object)MemberwiseClone();
			copy._id = ++_lastId;
			return copy;
		}
	}

	public class GameObject : Object
	{
		internal List<Component> Components = new List<Component>();
		bool _active = true;
		public int layer;
		public string tag = "Untagged";

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.Objects.Add(this);
		}

		public Transform transform { get; private set; }
		public bool activeSelf { get { return _active; } }
		public bool activeInHierarchy { get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value) { _active = value; }
		public bool CompareTag(string tag) { return this.tag == tag; }

		public T AddComponent<T>() where T : Component, new()
		{
			return (T)Attach(new T());
		}

		public T GetComponent<T>() where T : Component { return Components.OfType<T>().FirstOrDefault(); }
		public T GetComponentInChildren<T>() where T : Component { return GetComponentsInChildren<T>().FirstOrDefault(); }

		// Depth first, this object included, leaving out inactive objects.
		public T[] GetComponentsInChildren<T>() where T : Component
		{
			if (!_active)
			{
				return new T[0];
			}
			return Components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
		}

		// The host's way of delivering contacts and triggers: calls the method on each script.
		public void SendMessage(string methodName, object value)
		{
			if (activeInHierarchy)
			{
				foreach (MonoBehaviour b in Components.OfType<MonoBehaviour>().ToArray())
				{
					Engine.Call(b, methodName, value);
				}
			}
		}

		Component Attach(Component c)
		{
			c.gameObject = this;
			c.name = name;
			Components.Add(c);
			Engine.Wake(c);
			return c;
		}

		internal GameObject CloneTree(Transform parent, Dictionary<Object, Object> copies)
		{
			var copy = new GameObject(name) { _active = _active, layer = layer, tag = tag };
			copies[this] = copy;
			copies[transform] = copy.transform;
			copy.transform.parent = parent;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localRotation = transform.localRotation;
			foreach (Component c in Components.Where(c => !(c is Transform)))
			{
				var cc = (Component)c.Clone();
				cc.Awoken = cc.Started = false;
				copies[c] = copy.Attach(cc);
			}
			foreach (Transform child in transform.children)
			{
				child.gameObject.CloneTree(copy.transform, copies);
			}
			return copy;
		}

		internal void Destroy()
		{
			Destroyed = true;
			Engine.Objects.Remove(this);
			Components.ForEach(c => c.Destroyed = true);
			transform.children.ToList().ForEach(c => c.gameObject.Destroy());
			transform.parent = null;
		}
	}

	public class Component : Object
	{
		internal bool Awoken, Started;

		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		public bool CompareTag(string tag) { return gameObject.CompareTag(tag); }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return gameObject.GetComponentsInChildren<T>(); }

		internal void PointAtCopies(Dictionary<Object, Object> copies)
		{
			for (Type t = GetType(); t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = f.GetValue(this);
					Object copy;
					if (value is Object o && copies.TryGetValue(o, out copy))
					{
						f.SetValue(this, copy);
					}
					else if (value is Object[] array)
					{
						array = (Object[])array.Clone();
						for (int i = 0; i < array.Length; i++)
						{
							if (array[i] != null && copies.TryGetValue(array[i], out copy)) array[i] = copy;
						}
						f.SetValue(this, array);
					}
				}
			}
		}
	}

	public class MonoBehaviour : Component
	{
		public void Invoke(string methodName, float time)
		{
			InvokeRepeating(methodName, time, 0);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.Timers.Add(new Engine.Timer { Target = this, Method = methodName, Due = Time.time + time, Repeat = repeatRate });
		}

		public void CancelInvoke(string methodName)
		{
			Engine.Timers.RemoveAll(t => t.Target == this && t.Method == methodName);
		}
	}

	public class Transform : Component
	{
		Transform _parent;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		internal Quaternion localRotation = Quaternion.identity;

		// Keeps the world position and rotation, as Unity does.
		public Transform parent
		{
			get { return _parent; }
			set
			{
				Vector3 p = position;
				Quaternion r = rotation;
				if (_parent != null) _parent.children.Remove(this);
				_parent = value;
				if (value != null) value.children.Add(this);
				position = p;
				rotation = r;
			}
		}

		public Transform root { get { return _parent == null ? this : _parent.root; } }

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

		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
		public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }
	}
}

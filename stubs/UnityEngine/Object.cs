// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour and Transform, with Instantiate, and the serialization attributes that src/ uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		internal bool destroyed;
		string objectName;

		public virtual string name {
			get { return objectName; }
			set { objectName = value; }
		}

		// A destroyed object compares equal to null, as in Unity.
		public static implicit operator bool(Object o) {
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static bool operator ==(Object a, Object b) {
			if (!a || !b) {
				return !a && !b;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		public override bool Equals(object other) {
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		/// <summary>
		/// The components of type T on active objects.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Object {
			return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();
		}

		/// <summary>
		/// Clones the original's GameObject with its components and children. Fields of the clones
		/// that point into the cloned hierarchy are pointed at the copies.
		/// </summary>
		public static T Instantiate<T>(T original) where T : Object {
			// Unity's Instantiate without a parent argument puts the clone at the scene root; this
			// stub gives the clone the source's parent on the next lines.
			GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = source.Clone(source.transform.parent, map);
			copy.name = source.name + "(Clone)";
			foreach (Object clone in map.Values) {
				if (clone is Component component && !(clone is Transform)) {
					for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType) {
						foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
							if (field.GetValue(component) is Object value && map.TryGetValue(value, out Object mapped)) {
								field.SetValue(component, mapped);
							}
						}
					}
				}
			}
			foreach (Object clone in map.Values.ToList()) {
				if (clone is Component component) {
					Engine.Awake(component);
				}
			}
			return (T)map[original];
		}
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		bool active = true;

		public GameObject(string name = "GameObject") {
			this.name = name;
			tag = "Untagged";
			transform = new Transform();
			transform.owner = this;
			components.Add(transform);
			Engine.objects.Add(this);
		}

		public Transform transform { get; }

		public string tag { get; set; }

		public bool activeSelf {
			get { return active; }
		}

		public bool activeInHierarchy {
			get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) {
			// Only the flag changes here: unlike Unity, no OnEnable or OnDisable runs on the
			// object's components.
			active = value;
		}

		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.owner = this;
			components.Add(component);
			if (Engine.loaded) {
				Engine.Awake(component);
			}
			return component;
		}

		public T GetComponent<T>() {
			return components.OfType<T>().FirstOrDefault();
		}

		internal GameObject Clone(Transform parent, Dictionary<Object, Object> map) {
			GameObject copy = new GameObject(name);
			copy.tag = tag;
			copy.active = active;
			map[this] = copy;
			map[transform] = copy.transform;
			copy.transform.SetParent(parent);
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localScale = transform.localScale;
			copy.transform.rotation = transform.rotation;
			foreach (Component component in components) {
				if (!(component is Transform)) {
					Component clone = component.Copy();
					clone.owner = copy;
					clone.awoken = clone.started = false;
					copy.components.Add(clone);
					map[component] = clone;
				}
			}
			foreach (Transform child in transform.children.ToList()) {
				child.gameObject.Clone(copy.transform, map);
			}
			return copy;
		}
	}

	public class Component : Object {
		internal GameObject owner;
		internal bool awoken, started;

		public GameObject gameObject {
			get { return owner; }
		}

		public Transform transform {
			get { return owner.transform; }
		}

		public override string name {
			get { return owner.name; }
			set { owner.name = value; }
		}

		public T GetComponent<T>() {
			return owner.GetComponent<T>();
		}

		internal Component Copy() {
			// MemberwiseClone copies every field, private and unserialized ones included, and the
			// clone shares reference values such as lists with the original; Unity's Instantiate
			// copies only serialized state and gives serialized lists their own copies.
			return (Component)MemberwiseClone();
		}
	}

	public class Behaviour : Component {
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour {
		public Coroutine StartCoroutine(IEnumerator routine) {
			return Engine.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine) {
			routine.done = true;
		}
	}

	/// <summary>
	/// World position is the parent's position plus localPosition; rotation and scale are kept as
	/// they are set, without composing them with the parent's.
	/// </summary>
	public class Transform : Component {
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;

		public Vector3 localPosition { get; set; }

		public Vector3 localScale { get; set; } = Vector3.one;

		public Quaternion rotation { get; set; } = Quaternion.identity;

		public Vector3 position {
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		public Transform parent {
			get { return parentTransform; }
			set { SetParent(value); }
		}

		// Keeps the world position, as Unity's SetParent does by default.
		public void SetParent(Transform newParent) {
			Vector3 world = position;
			if (parentTransform != null) {
				parentTransform.children.Remove(this);
			}
			parentTransform = newParent;
			if (newParent != null) {
				newParent.children.Add(this);
			}
			position = world;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute {
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute {
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class HeaderAttribute : Attribute {
		public HeaderAttribute(string header) {
		}
	}
}

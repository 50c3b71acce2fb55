// Stand-in for the Unity engine: GameObject, a named, activatable holder of components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool isPrefab;
		internal bool dontDestroyOnLoad;
		// Set while its destruction runs, so OnDisable/OnDestroy can't bring it back to life.
		internal bool destroying;

		public GameObject(string name) : this(name, true)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type type in components) {
				AddComponent(type);
			}
		}

		internal GameObject(string name, bool withTransform)
		{
			this.name = name;
			if (withTransform) {
				m_Transform = new Transform();
				m_Transform.m_GameObject = this;
				components.Add(m_Transform);
			}
			Engine.objects.Add(this);
		}

		public Transform transform {
			get { return m_Transform; }
		}

		public bool activeSelf {
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy {
			get { return m_ActiveSelf && ((object)m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy); }
		}

		// Gets messages, is found by Find*, is hit by raycasts.
		internal bool IsLive {
			get { return !destroyed && !destroying && activeInHierarchy && !m_Transform.root.gameObject.isPrefab; }
		}

		// Children follow: Awake/OnEnable or OnDisable run at once, as in Unity.
		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) {
				return;
			}
			m_ActiveSelf = value;
			Engine.Refresh(this);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		// On an active object Awake and OnEnable run at once; on an inactive one, when it becomes active.
		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
				if (GetComponent(required.m_Type0) == null) {
					AddComponent(required.m_Type0);
				}
			}
			if (typeof(Transform).IsAssignableFrom(componentType)) {
				if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform)) {
					ReplaceTransform();
				}
				return m_Transform;
			}
			Component component = (Component)Activator.CreateInstance(componentType, true);
			component.m_GameObject = this;
			components.Add(component);
			Engine.UpdateComponent(component);
			return component;
		}

		// The RectTransform takes the Transform's place: same parent, children, sibling index and position.
		void ReplaceTransform()
		{
			Transform old = m_Transform;
			RectTransform rect = new RectTransform();
			rect.m_GameObject = this;
			rect.localPosition = old.localPosition;
			rect.localEulerAngles = old.localEulerAngles;
			rect.m_Parent = old.m_Parent;
			if ((object)old.m_Parent != null) {
				List<Transform> siblings = old.m_Parent.children;
				siblings[siblings.IndexOf(old)] = rect;
			}
			rect.children = old.children;
			foreach (Transform child in rect.children) {
				child.m_Parent = rect;
			}
			old.children = new List<Transform>();
			components[components.IndexOf(old)] = rect;
			m_Transform = rect;
			old.destroyed = true;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) {
				if (!c.destroyed && type.IsInstanceOfType(c)) {
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			return components.FindAll(c => !c.destroyed && c is T).ConvertAll(c => (T)(object)c).ToArray();
		}
	}
}

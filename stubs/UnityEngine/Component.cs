// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject m_GameObject;
		// Lifecycle state: Awake ran, OnEnable ran last (not OnDisable), Start ran.
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool enabledCalled;
		[NonSerialized] internal bool started;

		public GameObject gameObject {
			get { return m_GameObject; }
		}

		public Transform transform {
			get { return (object)m_GameObject == null ? null : m_GameObject.transform; }
		}

		public override string name {
			get { return (object)m_GameObject == null ? base.name : m_GameObject.name; }
			set {
				if ((object)m_GameObject == null) {
					base.name = value;
				} else {
					m_GameObject.name = value;
				}
			}
		}

		public T GetComponent<T>()
		{
			return m_GameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;

		// Toggling calls OnEnable/OnDisable when the GameObject is active.
		public bool enabled {
			get { return m_Enabled; }
			set {
				if (m_Enabled == value) {
					return;
				}
				m_Enabled = value;
				if ((object)m_GameObject != null) {
					Engine.UpdateComponent(this);
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal List<Coroutine> coroutines = new List<Coroutine>();

		// Runs to the first yield at once; then stepped each frame after Update.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.IsLive) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.StartCoroutine(this, routine);
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in coroutines) {
				c.done = true;
			}
			coroutines.Clear();
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal int lastFrame;
		// What the last yield waits for: a Coroutine, or resumeAt (game time) for WaitForSeconds.
		internal Coroutine waitFor;
		internal double resumeAt;

		internal Coroutine()
		{
		}
	}
}

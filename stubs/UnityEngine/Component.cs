// Stand-in for the Unity engine: Component and Behaviour.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject attachedTo;

		public GameObject gameObject
		{
			get { return attachedTo; }
		}

		public Transform transform
		{
			get { return attachedTo.transform; }
		}

		public override string name
		{
			get { return attachedTo != null ? attachedTo.name : base.name; }
			set { attachedTo.name = value; }
		}

		public Component GetComponent(Type type)
		{
			return attachedTo.GetComponent(type);
		}

		public T GetComponent<T>()
		{
			return attachedTo.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return attachedTo.GetComponents<T>();
		}

		public Component GetComponentInChildren(Type type)
		{
			return attachedTo.GetComponentInChildren(type);
		}

		public T GetComponentInChildren<T>()
		{
			return attachedTo.GetComponentInChildren<T>();
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return attachedTo.GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			return attachedTo.GetComponentsInChildren(type, includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return attachedTo.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return attachedTo.GetComponentsInChildren<T>(includeInactive);
		}

		public void SendMessage(string methodName)
		{
			attachedTo.SendMessage(methodName);
		}

		public void SendMessage(string methodName, object value)
		{
			attachedTo.SendMessage(methodName, value);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			attachedTo.SendMessage(methodName, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			attachedTo.SendMessage(methodName, value, options);
		}

		public void BroadcastMessage(string methodName)
		{
			attachedTo.BroadcastMessage(methodName);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			attachedTo.BroadcastMessage(methodName, parameter);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			attachedTo.BroadcastMessage(methodName, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			attachedTo.BroadcastMessage(methodName, parameter, options);
		}

		public Renderer renderer
		{
			get { return attachedTo.renderer; }
		}

		public Collider collider
		{
			get { return attachedTo.collider; }
		}

		public Rigidbody rigidbody
		{
			get { return attachedTo.rigidbody; }
		}

		public Animation animation
		{
			get { return attachedTo.animation; }
		}

		public Camera camera
		{
			get { return attachedTo.camera; }
		}

		public ParticleSystem particleSystem
		{
			get { return attachedTo.particleSystem; }
		}
	}

	public class Behaviour : Component
	{
		internal bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value)
					return;
				isEnabled = value;
				if (this is MonoBehaviour mb && attachedTo != null)
					EngineLoop.Refresh(mb);
			}
		}
	}
}

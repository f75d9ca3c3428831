/*
 * Keeps one child PuppetBehaviour active and forwards ApplyUpdate to it. Init deactivates every
 * behaviour, then activates the first one found in the children. Later switches look a behaviour
 * up by exact type or by GameObject name, and enabling one first disables the current one.
 */
using UnityEngine;

using System.Collections.Generic;


namespace BabyPuppet
{
	public class PuppetBehaviourController : BaseController
	{
		#region Initialization Methods

		public virtual void Init()
		{
			foreach (PuppetBehaviour b in Behaviours)
			{
				DisableBehaviour(b);
			}

			EnableFirstBehaviour();
		}

		#endregion


		#region Behaviour Methods

		public override void ApplyUpdate()
		{
			if (ActiveBehaviour)
			{
				ActiveBehaviour.ApplyUpdate();
			}
		}

		#endregion


		#region Querying Methods

		public PuppetBehaviour GetBehaviour<T>() where T: PuppetBehaviour
		{
			foreach (PuppetBehaviour o in Behaviours)
			{
				// Matches the exact runtime type only, so a subclass of T is not found. The first
				// match in child order wins.
				if (o.GetType() == typeof(T))
				{
					return o;
				}
			}
			return null;
		}

		public PuppetBehaviour GetBehaviour(string name)
		{
			return (BehavioursByName.ContainsKey(name)) ? BehavioursByName[name] : null;
		}

		public void SetBehaviour<T>() where T: PuppetBehaviour
		{
			PuppetBehaviour behaviour = GetBehaviour<T>();
			if (behaviour)
			{
				EnableBehaviour(behaviour);
			}
		}

		public void SetBehaviour(string name)
		{
			PuppetBehaviour behaviour = GetBehaviour(name);
			if (behaviour)
			{
				EnableBehaviour(behaviour);
			}
		}

		#endregion


		#region Enabling Methods

		public void EnableFirstBehaviour()
		{
			if (Behaviours.Count > 0)
			{
				EnableBehaviour(Behaviours[0]);
			}
		}

		protected virtual void DisableBehaviour(PuppetBehaviour b)
		{
			b.gameObject.SetActive(false);
			// The object is deactivated before OnDeactivate runs. Init also calls this on
			// behaviours that were never active.
			b.OnDeactivate();
		}

		protected virtual void EnableBehaviour(PuppetBehaviour b)
		{
			// Enabling the behaviour that is already active disables and reactivates it, running
			// both callbacks.
			if (ActiveBehaviour)
			{
				DisableBehaviour(ActiveBehaviour);
			}
			b.gameObject.SetActive(true);
			b.OnActivate();

			ActiveBehaviour = b;
		}

		#endregion


		#region Properties

		public PuppetBehaviour ActiveBehaviour { get; protected set; }

		#endregion


		#region Collections

		public List<PuppetBehaviour> Behaviours
		{
			get
			{
				if (m_Behaviours == null)
				{
					// GetComponentsInChildren skips inactive objects by default. Init reads this
					// list before deactivating anything, which fills the cache while every
					// behaviour is still active.
					m_Behaviours = new List<PuppetBehaviour>(GetComponentsInChildren<PuppetBehaviour>());
				}
				return m_Behaviours;
			}
		}

		public Dictionary<string, PuppetBehaviour> BehavioursByName
		{
			get
			{
				if (m_BehavioursByName == null)
				{
					m_BehavioursByName = new Dictionary<string, PuppetBehaviour>();
					foreach (PuppetBehaviour b in Behaviours)
					{
						if (m_BehavioursByName.ContainsKey(b.name))
						{
							// A behaviour whose name repeats is logged and left out, so a name
							// lookup returns the first behaviour with that name.
							Debug.LogWarning(string.Format("{0} already contains PuppetBehaviour with the name {1}", this, b.name), this);
						}
						else
						{
							m_BehavioursByName.Add(b.name, b);
						}
					}
				}
				return m_BehavioursByName;
			}
		}

		List<PuppetBehaviour> m_Behaviours;

		Dictionary<string, PuppetBehaviour> m_BehavioursByName;

		#endregion
	}
}

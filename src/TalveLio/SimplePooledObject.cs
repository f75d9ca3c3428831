using UnityEngine;

namespace TalveLio
{
	public class SimplePooledObject : MonoBehaviour, IPooledObject
	{
		[SerializeField]
		protected float m_MaxDuration;

		public float MaxDuration { get { return m_MaxDuration; } protected set { m_MaxDuration = value; } }

		public GameObjectPool GameObjectPool { get; set; }

		public void Destroy()
		{
			this.GameObjectPool.Destroy(this.gameObject);
		}

		/// <summary>
		/// Unity calls Reset when the component is added in the editor; MaxDuration then defaults
		/// to 1 second.
		/// </summary>
		public virtual void Reset()
		{
			m_MaxDuration = 1f;
		}

		/// <summary>
		/// Every enable schedules a return to the pool after MaxDuration seconds, so GameObjectPool
		/// must be set before that time.
		/// </summary>
		protected virtual void OnEnable()
		{
			if(Application.isPlaying)
				base.Invoke("Destroy", MaxDuration);
		}

		/// <summary>
		/// A disable (such as an early return to the pool) drops the pending return, so a later
		/// enable counts MaxDuration afresh.
		/// </summary>
		protected virtual void OnDisable()
		{
			base.CancelInvoke();
		}
	}
}

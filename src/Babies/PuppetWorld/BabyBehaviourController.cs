/*
 * Maps baby events (grab, attach and land) to named face behaviours on the child Puppet, which is
 * found once and then cached.
 */
using UnityEngine;
using BabyPuppet;

namespace Babies.PuppetWorld
{
	public class BabyBehaviourController : MonoBehaviour
	{
		private Puppet m_Puppet;

		public void OnGrab ()
		{
			Puppet.SetFaceBehaviour("Grab");
		}
		
		public void OnAttach ()
		{
			Puppet.SetFaceBehaviour("Attach");
		}

		public void OnLand ()
		{
			Puppet.SetFaceBehaviour("Land");
		}

		private Puppet Puppet { get { m_Puppet = m_Puppet ?? GetComponentInChildren<Puppet>();		return m_Puppet; } }
	}
}

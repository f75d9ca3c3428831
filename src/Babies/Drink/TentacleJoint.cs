/*
 * Caches its own Transform on first access, so per-frame position updates skip GetComponent.
 */
using System;
using UnityEngine;

namespace Babies.Drink {

public class TentacleJoint : MonoBehaviour
{
	[NonSerialized] protected Transform m_Transform;

	public virtual Transform Transform { get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; } }
}

} // namespace Babies.Drink

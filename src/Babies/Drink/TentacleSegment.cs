/*
 * Provides its Transform and LineRenderer, each fetched with GetComponent on first access and
 * cached in a field for later calls.
 */
using System;
using UnityEngine;

namespace Babies.Drink {

public class TentacleSegment : MonoBehaviour
{
	[NonSerialized] protected Transform m_Transform;

	[NonSerialized] protected LineRenderer m_LineRenderer;

	public virtual Transform Transform { get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; } }

	public virtual LineRenderer LineRenderer { get { m_LineRenderer = m_LineRenderer ?? GetComponent<LineRenderer>(); return m_LineRenderer; } }
}

} // namespace Babies.Drink

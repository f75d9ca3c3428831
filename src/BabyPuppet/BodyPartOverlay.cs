/*
 * Copies a body part's x/y position, rotation and scale onto this object every frame, keeping its
 * own z depth for layering.
 */
using UnityEngine;

namespace BabyPuppet
{
	public class BodyPartOverlay : MonoBehaviour
	{
		public Transform Transform
		{
			get
			{
				if(!m_Transform) m_Transform = GetComponent<Transform>();
				return m_Transform;
			}
		}

		[ContextMenu("Align")]
		public virtual void Align()
		{
			if(BodyPart) {
				Transform.position = (Vector3)BodyPart.Position + Transform.position.z * Vector3.forward;
				Transform.rotation = BodyPart.Transform.rotation;
				Transform.localScale = BodyPart.Transform.localScale;
			}
		}

		protected virtual void Update()
		{
			Align();
		}

		[Header("Body")]
		[SerializeField]
		public BodyPart BodyPart;

		Transform m_Transform;
	}
}

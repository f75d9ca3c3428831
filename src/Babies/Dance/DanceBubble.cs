/*
 * A bath bubble used in the dance scene. Each starts its animation on a random frame, joins the
 * parent DepthGroup when taken from the pool, and leaves it when returned.
 */
using UnityEngine;
using Babies.Bath;
using MelvoRo;
using TalveLio;

namespace Babies.Dance {
	public class DanceBubble : TubBubble, IDepthGroupElement {
		
		private MeshAnimator m_Animator;
		
		public MeshAnimator Animator {
			get {
				m_Animator = m_Animator ?? GetComponent<MeshAnimator>();
				return m_Animator;
			}
		}

		public DepthGroup DepthGroup {
			get;
			set;
		}
		
		protected override void Init() {
			base.Init();
			
			Animator.Jump(RandomFrame);
		}
		
		private int RandomFrame {
			get {
				// The integer Range excludes the upper bound, so any frame index is valid.
				return Random.Range(0, Animator.Animation.Frames.Length);
			}
		}
		
		override public void OnDepool(IComponentPool pool) {
			base.OnDepool(pool);
			
			// Looked up at each depool, since a pooled bubble may sit under a different parent.
			DepthGroup = GetComponentInParent<DepthGroup>();
			DepthGroup.AddElement(this);
		}
		
		override public void OnRepool(IComponentPool pool) {
			base.OnRepool(pool);
			
			DepthGroup.RemoveElement(this);
		}

		/// <summary>
		/// Explicit implementation that hands the group the bubble's own Transform.
		/// </summary>
		Transform IDepthGroupElement.Transform {
			get {
				return Transform;
			}
		}
	}
}

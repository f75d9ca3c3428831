/*
 * Drives a marker transform from a MarkerAnimation in step with a MelvoRo mesh animator. On each
 * jump it picks a marker frame and copies that frame's position, z rotation and x/y scale onto
 * AnimatedTransform; play and stop do nothing.
 */
using UnityEngine;
using System;

using MelvoRo;

namespace Babies.Utils
{
    public class MarkerAnimator : MonoBehaviour, IMeshAnimatorObserver
    {
        [SerializeField]
        protected MarkerAnimation m_MarkerAnimation;
        [SerializeField]
        protected Transform m_AnimatedTransform;
        
        [NonSerialized]
        protected MelvoRo.MeshAnimator m_MeshAnimator;
        [NonSerialized]
        protected Transform m_Transform;

        // Properties
        public virtual Transform AnimatedTransform { get { return m_AnimatedTransform; } set { m_AnimatedTransform = value; } }
        public virtual MarkerAnimation MarkerAnimation { get { return m_MarkerAnimation; } set { m_MarkerAnimation = value; } }
        /// <summary>
        /// Looked up with GetComponent on first access and cached for later calls.
        /// </summary>
        public virtual Transform Transform { get { m_Transform = (m_Transform ?? GetComponent<Transform>()); return m_Transform; } }

        public virtual void OnMeshAnimatorJump(MelvoRo.MeshAnimator animator)
        {
            // When the mesh animation's last index equals the last marker index, frames map one to
            // one; otherwise Progress is scaled over the marker frames, e.g. 5 markers and
            // Progress 0.5 give RoundToInt(0.5 * 4) = 2.
            int index = ((animator.LastIndex == (MarkerAnimation.Frames.Length - 1)) ? animator.CurrentIndex : Mathf.RoundToInt(animator.Progress * (MarkerAnimation.Frames.Length - 1)));
            MarkerAnimationFrame frame = MarkerAnimation.Frames[index];
            AnimatedTransform.localPosition = frame.Position;
            // Only the z rotation comes from the frame, and z scale is held at 1.
            AnimatedTransform.localEulerAngles = new Vector3(0.0f, 0.0f, frame.Rotation);
            AnimatedTransform.localScale = new Vector3(frame.Scale.x, frame.Scale.y, 1.0f);
        }

        public virtual void OnMeshAnimatorPlay(MelvoRo.MeshAnimator animator) {

        }

        public virtual void OnMeshAnimatorStop(MelvoRo.MeshAnimator animator) {

        }
    }
}

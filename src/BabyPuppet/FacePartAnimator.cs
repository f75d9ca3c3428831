/*
 * Plays a face part's In, Loop and Out mesh animations frame by frame and moves the part's socket
 * to follow the matching marker animation. Assigning FacePartAnimation starts the In animation;
 * each ApplyUpdate then counts down game frames and steps the MeshAnimator one frame when the
 * count reaches zero. At an animation's last frame, In and Out settle into their rest state and
 * notify Observer, while Loop restarts itself. The socket is repositioned after every frame step,
 * and SocketDisplacement gives a smoother reading by sampling the marker's bezier path at the
 * current playback progress.
 */
namespace BabyPuppet
{

    using UnityEngine;
    using System;
    using MelvoRo;

    public class FacePartAnimator : MonoBehaviour
    {

        private Face m_Face;
        private FacePart m_FacePart;
        private FacePartAnimation m_FacePartAnimation;
        private Head m_Head;
        private MeshAnimationSource m_MeshAnimationSource;
        private MeshAnimator m_MeshAnimator;
        private IFacePartAnimatorObserver m_Observer;

        public FacePartAnimation FacePartAnimation
        {
            get { return m_FacePartAnimation; }
            // Replacing the animation set runs PlayIn at once, which can finish immediately and
            // notify Observer.
            set { m_FacePartAnimation = value; PlayIn(); }
        }
        public FacePartKey Key { get { return FacePart.Key; } }
        public FacePartAnimatorState State { get; protected set; }
        public Boolean IsPlaying
        {
            // In and Out are rest states; only these three states advance frames in
            // UpdatePlayback.
            get { return State == FacePartAnimatorState.PlayingIn || State == FacePartAnimatorState.Looping || State == FacePartAnimatorState.PlayingOut; }
        }
        public IFacePartAnimatorObserver Observer { get; set; }
        public Vector2 SocketDisplacement
        {
            get { return GetCurrentSocketDisplacement(); }
        }
        public MeshAnimation MeshAnimation
        {
            get { return MeshAnimationSource.Animation; }
            protected set
            {
                MeshAnimationSource.Animation = value;

                // Game frames per mesh frame. At a target of 60 fps and a 12 fps animation this is
                // 5. A 10 frame animation then spans 50 updates, and FramesTotalInverse is 0.02. No
                // target (-1) assumes 60, and an animation faster than the target steps every frame.
                FramesBetweenJump = Mathf.Max(1, Mathf.RoundToInt((Application.targetFrameRate < 0 ? 60 : Application.targetFrameRate) / (1F * value.FramesPerSecond)));
                FramesUntilJump = FramesBetweenJump;
                FramesTotalInverse = 1F / (1F * value.Frames.Length * FramesBetweenJump);

                // Restarts at frame 0 and moves the socket to that frame right away, so every
                // assignment, even of the animation already playing, restarts playback.
                MeshAnimator.Jump(0);
                AnimateSocket();
            }
        }
        public MeshAnimator MeshAnimator
        {
            get
            {
                if (!m_MeshAnimator)
                {
                    m_MeshAnimator = GetComponent<MeshAnimator>();
                }
                return m_MeshAnimator;
            }
        }
        public Single Progress
        {
            get
            {
                // Game frames elapsed in this animation: full steps already taken plus frames
                // counted down toward the next one. With 5 frames per step, frame index 2 and 3
                // frames left, this is 10 + 2 = 12, and with FramesTotalInverse 0.02 Progress is
                // 0.24.
                Int32 framesForCurrentAnimation = (FramesBetweenJump * MeshAnimator.CurrentIndex) + (FramesBetweenJump - FramesUntilJump);
                return framesForCurrentAnimation * FramesTotalInverse;
            }
        }

        public void ApplyUpdate()
        {
            UpdatePlayback();
        }

        public void PlayOutAnimation()
        {
            PlayOut();
        }

        public void SkipOutAnimation()
        {
            // Goes straight to the Out rest state and notifies Observer without playing anything.
            OnDidFinishOut();
        }

        public void PlayLoopAnimation()
        {
            PlayLoop();
        }

        public Vector2 GetSocketDisplacement()
        {
            return GetCurrentSocketDisplacement();
        }

        protected Face Face
        {
            get
            {
                if (!m_Face)
                {
                    m_Face = GetComponentInParent<Face>();
                }
                return m_Face;
            }
        }
        protected FacePart FacePart
        {
            get
            {
                if (!m_FacePart)
                {
                    m_FacePart = GetComponent<FacePart>();
                }
                return m_FacePart;
            }
        }
        protected FacePartSocket Socket { get { return FacePart.Socket; } }
        protected MeshAnimationSource MeshAnimationSource
        {
            get
            {
                if (!m_MeshAnimationSource)
                {
                    m_MeshAnimationSource = GetComponent<MeshAnimationSource>();
                }
                return m_MeshAnimationSource;
            }
        }
        protected Int32 FramesBetweenJump { get; set; }
        protected Int32 FramesUntilJump { get; set; }
        protected Single FramesTotalInverse { get; set; }

        protected void PlayIn()
        {
            MeshAnimation animation = GetMeshAnimation(FacePartAnimationKey.In);
            // A missing In animation, or a part already resting In, completes at once and still
            // notifies Observer.
            if (!animation || State == FacePartAnimatorState.In)
            {
                OnDidFinishIn();
                return;
            }

            // Don't override MeshAnimation if is already playing back.
            if (MeshAnimation != animation)
            {
                State = FacePartAnimatorState.PlayingIn;
                MeshAnimation = animation;
            }
        }

        protected void PlayLoop()
        {
            MeshAnimation animation = GetMeshAnimation(FacePartAnimationKey.Loop);
            if (animation)
            {
                // Without a Loop animation the state and the current animation are left as they
                // are.
                State = FacePartAnimatorState.Looping;
                MeshAnimation = animation;
            }
        }

        protected void PlayOut()
        {
            MeshAnimation animation = GetMeshAnimation(FacePartAnimationKey.Out);
            if (!animation || State == FacePartAnimatorState.Out)
            {
                OnDidFinishOut();
                return;
            }

            // Don't override MeshAnimation if is already playing back.
            if (MeshAnimation != animation)
            {
                State = FacePartAnimatorState.PlayingOut;
                MeshAnimation = animation;
            }
        }

        protected void UpdatePlayback()
        {
            if (!IsPlaying) { return; }
            // Counts down one game frame; nothing else happens until FramesBetweenJump calls have
            // passed.
            if (--FramesUntilJump > 0)
            {
                return;
            }

            // On the last frame the state decides what comes next; otherwise the animator steps
            // forward one frame.
            Boolean reachedEndOfAnimation = MeshAnimator.CurrentIndex == MeshAnimation.Frames.Length - 1;
            if (reachedEndOfAnimation)
            {
                switch (State)
                {
                    case FacePartAnimatorState.PlayingOut:
                        OnDidFinishOut();
                        break;
                    case FacePartAnimatorState.PlayingIn:
                        OnDidFinishIn();
                        break;
                    case FacePartAnimatorState.Looping:
                        // Looping reassigns the loop animation, which jumps back to frame 0
                        // through the MeshAnimation setter.
                        OnDidFinishLoop();
                        break;
                }
            }
            else
            {
                MeshAnimator.Jump(MeshAnimator.CurrentIndex + 1);
                AnimateSocket();
            }

            // Starts the countdown for the next frame step.
            FramesUntilJump = FramesBetweenJump;
        }

        protected void OnDidFinishOut()
        {
            State = FacePartAnimatorState.Out;
            // Observer is dereferenced without a check, so it must be set before any animation can
            // finish.
            Observer.OnFacePartAnimatorDidFinishOut(this);
        }

        protected void OnDidFinishIn()
        {
            State = FacePartAnimatorState.In;
            Observer.OnFacePartAnimatorDidFinishIn(this);
        }

        protected void OnDidFinishLoop()
        {
            PlayLoop();
        }

        protected void AnimateSocket()
        {
            MarkerAnimation markerAnimation = GetMarkerAnimation();
            if (markerAnimation)
            {
                MarkerAnimationFrame frame = GetCurrentMarkerAnimationFrame(markerAnimation);

                // The marker position is converted from marker registration space into face space
                // before it becomes the socket's local position.
                Socket.LocalPosition = MarkerToSocketPosition(frame.Position);
                // When the frame has any skew, its x skew is used as the rotation in place of the
                // frame's rotation.
                Socket.LocalRotation = frame.Skew == Vector2.zero ? frame.Rotation : frame.Skew.x;
                Socket.LocalScale = frame.Scale;

                // The part is re-applied to its socket here; ResetSocket below changes socket
                // values without calling ApplySocket.
                FacePart.ApplySocket();
            }
            else
            {
                ResetSocket();
            }
        }

        protected void ResetSocket()
        {
            // Returns the socket to the position recorded in its Start, unrotated and at unit
            // scale.
            Socket.LocalPosition = Socket.LocalStartPosition;
            Socket.LocalRotation = 0F;
            Socket.LocalScale = Vector2.one;
        }

        protected MarkerAnimation GetMarkerAnimation()
        {
            // The current animation's key is found by comparing it with each key's mesh animation;
            // the first match in enum order wins, and no match gives null.
            foreach (FacePartAnimationKey key in Enum.GetValues(typeof(FacePartAnimationKey)))
            {
                if (MeshAnimation == GetMeshAnimation(key))
                {
                    return GetMarkerAnimation(key);
                }
            }
            return null;
        }

        protected MarkerAnimationFrame GetCurrentMarkerAnimationFrame(MarkerAnimation markerAnimation)
        {
            // Clamped so a marker animation with fewer frames than the mesh animation holds its
            // last frame instead of running past the end.
            Int32 frameIndex = Mathf.Clamp(MeshAnimator.CurrentIndex, 0, markerAnimation.Frames.Length - 1);
            return markerAnimation.Frames[frameIndex];
        }

        protected Vector2 GetCurrentSocketDisplacement()
        {
            Vector2 displacement = Vector2.zero;

            BezierPath currentMarkerBezier = GetCurrentMarkerBezier();
            if (currentMarkerBezier != null)
            {
                Vector2 currentMarkerBezierPosition = GetCurrentMarkerBezierPosition(currentMarkerBezier);
                // Measured against the socket's start position, so the displacement is zero when
                // the bezier point lies at the start.
                displacement = MarkerToSocketPosition(currentMarkerBezierPosition) - (Vector2)Socket.LocalStartPosition;
            }

            return displacement;
        }

        protected BezierPath GetCurrentMarkerBezier()
        {
            foreach (FacePartAnimationKey key in Enum.GetValues(typeof(FacePartAnimationKey)))
            {
                if (MeshAnimation == GetMeshAnimation(key))
                {
                    return GetMarkerBezier(key);
                }
            }
            return null;
        }

        protected Vector2 GetCurrentMarkerBezierPosition(BezierPath bezier)
        {
            return bezier.CalculateBezierPoint(Progress);
        }

        protected MeshAnimation GetMeshAnimation(FacePartAnimationKey key)
        {
            return FacePartAnimation != null ? FacePartAnimation.GetMeshAnimation(key) : null;
        }

        protected MarkerAnimation GetMarkerAnimation(FacePartAnimationKey key)
        {
            return FacePartAnimation != null ? FacePartAnimation.GetMarkerAnimation(key) : null;
        }

        protected BezierPath GetMarkerBezier(FacePartAnimationKey key)
        {
            return FacePartAnimation != null ? FacePartAnimation.GetMarkerBezier(key) : null;
        }

        protected Vector2 MarkerToSocketPosition(Vector2 point)
        {
            // Marker points are in the space of Face.MarkerRegistration; they go to world space
            // and then into the Face transform's local space.
            return Face.Transform.InverseTransformPoint(Face.MarkerRegistration.TransformPoint(point));
        }

    }

}

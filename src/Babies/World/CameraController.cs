using System;
using System.Linq;

using UnityEngine;


namespace Babies.World
{
    /// <summary>
    /// Manages scrolling and positioning of the camera relative to user actions.
    /// </summary>
    public class CameraController : MonoBehaviour
    {
        /// <summary>
        /// An enumeration of possible states.
        /// </summary>
        public enum CameraControllerState
        {
            //Undefined
            Unknown,

            //Interacting
            Normal
        }


        /// <summary>
        /// Gets the current instance.
        /// </summary>
        public static CameraController Current { get; protected set; }


        /// <summary>
        /// Gets the camera component.
        /// </summary>
        public virtual Camera Camera
        {
            get
            {
                this.m_Camera = this.m_Camera ?? this.GetComponent<Camera>();
                return this.m_Camera;
            }
        }

        /// <summary>
        /// Gets the lerp value to apply when in a state where babies are to be prioritized closely located to the camera center.
        /// </summary>
        public virtual float CenterResponse
        {
            get { return this.m_CenterResponse; }
        }

        /// <summary>
        /// Gets the lerp value to apply when in a state where babies are to be prioritized closer to the edges of the camera where even a small amount of movement towards the camera edge will result in a maximum speed scroll.
        /// </summary>
        public virtual float EdgeResponse
        {
            get { return this.m_EdgeResponse; }
        }


        /// <summary>
        /// Gets a value indicating whether this instance is at trigger and zoomed.
        /// </summary>
        public virtual bool IsAtTriggerAndZoomed
        {
            get
            {
                // Unity's object test treats a missing or destroyed trigger as false.
                var trigger = ActivityTrigger.ActiveTrigger;
                // Close enough when the orthographic size is within 0.03 and the x,y position
                // within 0.1 of the trigger's target; z is not compared.
                return trigger ?
                    Mathf.Abs(this.Camera.orthographicSize - trigger.CameraSize) < 0.03f &&
                    ((Vector2)this.Transform.position - trigger.CameraTargetPosition).sqrMagnitude < 0.01f :
                    false;
            }
        }

        /// <summary>
        /// Gets the ratio of the screen width that is defined as the lower and upper screen edges where the camera is constantly scrolling at the maximum rate depending on whether a character is on the respective left or right sides of the screen.
        /// </summary>
        public virtual float SideWidthNormalized
        {
            get { return this.m_SideWidthNormalized; }
        }


        /// <summary>
        /// Gets the parent scene instance.
        /// </summary>
        public virtual WorldSceneController Scene
        {
            get
            {
                this.m_Scene = this.m_Scene ?? this.GetComponentInParent<WorldSceneController>();
                return this.m_Scene;
            }
        }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public virtual CameraControllerState State
        {
            get
            {
                return this.m_State;
            }
            protected set
            {
                var oldValue = this.m_State;
                var newValue = value;
                if (oldValue != newValue)
                {
                    // Will-change runs while m_State still holds the old value; did-change runs
                    // after the new one is stored.
                    this.OnStateWillChange(oldValue, newValue);
                    this.m_State = value;
                    this.OnStateDidChange(oldValue, newValue);
                }
            }
        }


        /// <summary>
        /// Gets the transform component.
        /// </summary>
        public virtual Transform Transform
        {
            get
            {
                this.m_Transform = this.m_Transform ?? this.GetComponent<Transform>();
                return this.m_Transform;
            }
        }


        /// <summary>
        /// Calculates the position of the camera after being wrapped in x & y dimensions.
        /// </summary>
        /// <param name="dx">x wrap direction, <= -1 wraps right to left, >= 1 wraps left to right.</param>
        /// <param name="dy">y wrap direction, <= -1 wraps down to up, >= 1 wraps up to down.</param>
        /// <returns>
        /// Calculated position of the wrapped camera.
        /// </returns>
        public Vector3 CalculateWrappedPosition(int dx, int dy)
        {
            // One step is a whole world size: 11360 by 640 pixels at 0.01 gives 113.6 m in x and
            // 6.4 m in y.
            return this.Transform.position + new Vector3(Game.WidthInMeters * dx, Game.HeightInMeters * dy, 0);
        }


        /// <summary>
        /// Wrap the camera position by the specified number of x & y dimension units.
        /// </summary>
        /// <param name="dx">x wrap direction, <= -1 wraps right to left, >= 1 wraps left to right.</param>
        /// <param name="dy">y wrap direction, <= -1 wraps down to up, >= 1 wraps up to down.</param>
        public virtual void Wrap(int dx, int dy)
        {
            this.Transform.position = this.CalculateWrappedPosition(dx, dy);
        }


        /// <summary>
        /// Forces the camera immediately into view with the hero character.
        /// </summary>
        public virtual void SnapToHero()
        {
            var position = this.Transform.position;
            // Only x follows the hero; y and z keep their current values.
            position.x = WorldBaby.Hero.Transform.position.x;
            this.Transform.position = position;
        }


        /// <summary>
        /// Sets this instance to default state.
        /// </summary>
        public virtual void Reset()
        {
            this.m_SideWidthNormalized = 0.2f;
            this.m_EdgeResponse = 0.125f;
            this.m_CenterResponse = 0.0f;
        }

        /// <summary>
        /// Initializes after awake.
        /// </summary>
        protected virtual void Start()
        {
            // Leaving Unknown here triggers the snap to the hero in OnStateWillChange.
            if (this.State == CameraControllerState.Unknown)
            {
                this.State = CameraControllerState.Normal;
            }
        }


        /// <summary>
        /// Makes the current instance.
        /// </summary>
        protected static void MakeCurrent(CameraController instance)
        {
            // The most recently enabled controller becomes current.
            CameraController.Current = instance;
        }

        /// <summary>
        /// Resigns current instance if the instance matches.
        /// </summary>
        /// <param name="instance">The desired *Current* instance to resign.</param>
        protected static void ResignCurrent(CameraController instance)
        {
            // Clears only if still current, so disabling an older controller does not clear a
            // newer one.
            if (CameraController.Current == instance)
            {
                CameraController.Current = null;
            }
        }


        /// <summary>
        /// Handles behaviors when awake and enabled.
        /// </summary>
        protected virtual void OnEnable()
        {
            CameraController.MakeCurrent(this);
        }

        /// <summary>
        /// Handles behaviors when disabled.
        /// </summary>
        protected virtual void OnDisable()
        {
            CameraController.ResignCurrent(this);
        }

        /// <summary>
        /// Scrolls the camera towards the hero or towards the babies being dragged.
        /// </summary>
        protected virtual void LateUpdate()
        {
            // Runs in LateUpdate so it sees the positions the babies reached in this frame's
            // Update.
            switch (this.Scene.State)
            {
                case WorldSceneController.SceneControllerState.Unknown:
                    break;

                case WorldSceneController.SceneControllerState.Normal:
                    if (WorldBaby.Hero == null)
                    {
                        // With no hero there is nothing to follow or clamp to, so the camera stays
                        // where it is.
                        break;
                    }

                    var position = this.Transform.position;
                    var targetX = position.x;
                    var dimensions = this.CameraViewDimensions();
                    var draggingCount = WorldBaby.All.Count(baby => baby.IsDragging);

                    if (draggingCount == 0)
                    {
                        // With nobody dragged the camera aims straight at the hero.
                        targetX = WorldBaby.Hero.Position.x;
                    }
                    else
                    {
                        var scroll = 0.0f;
                        foreach (var baby in WorldBaby.All)
                        {
                            if (baby.IsDragging)
                            {
                                // Edge values add up: two babies at opposite edges cancel and the
                                // camera holds, while two on the same edge can push the sum past
                                // 1.
                                scroll += this.ScrollValueNormalized(baby.Position.x);
                            }
                        }

                        if (scroll != 0.0f)
                        {
                            // Example with a 10 m wide view and SideWidthNormalized 0.2: scroll
                            // 0.5 aims 4 m ahead, scroll 1 aims 5 m (the view edge) and scroll 2
                            // aims 7 m.
                            targetX = position.x + Mathf.Sign(scroll) * dimensions.x * (0.5f - this.SideWidthNormalized * (1.0f - Mathf.Abs(scroll)));
                        }
                    }

                    // The response depends on where the target sits in the current view. With the
                    // default CenterResponse of 0, a target inside the middle band gives no
                    // movement, so the camera moves only once the target reaches a side band.
                    var response = Mathf.Lerp(this.CenterResponse, this.EdgeResponse, Mathf.Abs(this.ScrollValueNormalized(targetX)));
                    // Moves a fixed fraction of the remaining gap each frame; the default 0.125
                    // closes one eighth of it per frame.
                    position.x += (targetX - position.x) * response;

                    // With at most one baby dragged the hero is kept in view; with two or more the
                    // camera may leave the hero behind.
                    if (draggingCount <= 1)
                    {
                        var hero = WorldBaby.Hero;
                        // Without a collider, a 1 m box around the hero's position is used.
                        var bounds = hero.CurrentCollider ? hero.CurrentCollider.bounds : new Bounds(hero.Position, Vector3.one);
                        // Keeps the right edge of the hero's bounds within half a view width of
                        // the camera center, which is inside the view horizontally.
                        position.x = Mathf.Clamp(position.x, bounds.max.x - 0.5f * dimensions.x, bounds.max.x + 0.5f * dimensions.x);
                    }

                    this.Transform.position = position;
                    break;

                case WorldSceneController.SceneControllerState.NavigatingToActivity:
                    break;
            }
        }

        /// <summary>
        /// Handles state when the specified value has changed.
        /// </summary>
        /// <param name="oldState">the old value.</param>
        /// <param name="newState">the new value.</param>
        protected virtual void OnStateDidChange(CameraControllerState oldState, CameraControllerState newState)
        {
        }


        /// <summary>
        /// Handles behavior when the specified value is changing.
        /// </summary>
        /// <param name="oldState">the old value.</param>
        /// <param name="newState">the new value.</param>
        protected virtual void OnStateWillChange(CameraControllerState oldState, CameraControllerState newState)
        {
            if (newState == CameraControllerState.Normal)
            {
                // Runs before the state is stored, so entering Normal, including the first change
                // from Start, always begins centered on the hero.
                this.SnapToHero();
            }
        }


        /// <summary>
        /// Assuming the specified position might be wrapped of screen, attempts to wrap the position back in bounds.
        /// </summary>
        /// <param name="position">wrap tested position.</param>
        /// <returns>
        /// A wrapped replacement position.
        /// </returns>
        protected virtual Vector3 CalculateWrappedPosition(Vector3 position)
        {
            var offset = position - this.Transform.position;
            // Only a single wrap is applied: an offset over half the world width moves the point
            // one world width toward the camera. Example: camera at x 5 and point at x 110 gives
            // an offset of 105, over 56.8, so the point becomes -3.6.
            if (Mathf.Abs(offset.x) > Game.WidthInMeters * 0.5f)
            {
                position.x -= Mathf.Abs(Game.WidthInMeters) * (offset.x < 0 ? -1 : 1);
            }

            if (Mathf.Abs(offset.y) > Game.HeightInMeters * 0.5f)
            {
                position.y -= Mathf.Abs(Game.HeightInMeters) * (offset.y < 0 ? -1 : 1);
            }

            return position;
        }

        /// <summary>
        /// Gets the dimensions of the camera viewport.
        /// </summary>
        /// <returns>
        /// The dimensions of the camera view.
        /// </returns>
        protected virtual Vector2 CameraViewDimensions()
        {
            // Difference of the top-right and bottom-left viewport corners; for an orthographic
            // camera this is the view's world width and height.
            return (Vector2)(this.Camera.ViewportToWorldPoint(new Vector3(1, 1, 0)) - this.Camera.ViewportToWorldPoint(new Vector3(0, 0, 0)));
        }

        /// <summary>
        /// Gets the scroll value normalized.
        /// </summary>
        /// <param name="targetX">The target x.</param>
        /// <returns>
        /// The scroll value normalized.
        /// </returns>
        protected virtual float ScrollValueNormalized(float targetX)
        {
            var viewportPosition = this.Camera.WorldToViewportPoint(new Vector3(targetX, 0, 0));
            // Points outside the view count as being at its nearest edge.
            viewportPosition.x = Mathf.Clamp01(viewportPosition.x);

            var halfSide = this.SideWidthNormalized * 0.5f;
            // Each side band is split in half: the outer half scrolls at the full rate and the
            // inner half ramps down to zero.
            var portionLeft = this.SideWidthNormalized - halfSide;

            float value;
            // With SideWidthNormalized 0 neither side branch can be taken after the clamp, so the
            // zero divisor is never reached and the result is always 0.
            if (viewportPosition.x < this.SideWidthNormalized)
            {
                // Example with SideWidthNormalized 0.2: viewport x 0.05 gives -1, 0.15 gives -0.5,
                // and 0.2 or more gives 0.
                value = -1.0f * (1.0f - Mathf.Clamp01((viewportPosition.x - halfSide) / portionLeft));
            }
            else if (viewportPosition.x > 1.0f - this.SideWidthNormalized)
            {
                // Mirror of the left side: viewport x 0.85 gives 0.5 and 0.95 gives 1.
                value = 1.0f - Mathf.Clamp01((1.0f - viewportPosition.x - halfSide) / portionLeft);
            }
            else
            {
                value = 0.0f;
            }

            return value;
        }


        /// <summary>
        /// The ratio of the screen width that is defined as the lower and upper screen edges where the camera is constantly scrolling at the maximum rate depending on whether a character is on the respective left or right sides of the screen.
        /// </summary>
        [Range(0.0f, 0.5f)]
        [SerializeField]
        protected float m_SideWidthNormalized;

        /// <summary>
        /// Value of movement response when babies are near screen far edges.
        /// </summary>
        [SerializeField]
        protected float m_EdgeResponse;

        /// <summary>
        /// Value of movement response when babies are near center of screen.
        /// </summary>
        [SerializeField]
        protected float m_CenterResponse;


        /// <summary>
        /// The cached camera component.
        /// </summary>
        [NonSerialized]
        protected Camera m_Camera;

        /// <summary>
        /// The cached parent scene instance.
        /// </summary>
        [NonSerialized]
        protected WorldSceneController m_Scene;

        /// <summary>
        /// The state of this controller.
        /// </summary>
        [NonSerialized]
        protected CameraControllerState m_State;

        /// <summary>
        /// The cached transform component.
        /// </summary>
        [NonSerialized]
        protected Transform m_Transform;

        /// <summary>
        /// Current velocity of the camera. 
        /// </summary>
        [NonSerialized]
        protected float m_Velocity;
    }
}

using System;
using System.Collections.Generic;

using UnityEngine;

using TalveLio;


namespace Babies.World {
	/// <summary>
	/// Manages the MirrorballProjections by dynamically spawning, rotating them, and hiding them when not visible.
	/// </summary>
	public class Mirrorball : MonoBehaviour {
		/// <summary>
		/// Gets the direction of the light.
		/// </summary>
		public virtual Vector3 LightDirection {
			get {
				return this.m_LightDirection;
			}
		}


		/// <summary>
		/// Gets the radius of the orbit path.
		/// </summary>
		public virtual float Radius {
			get {
				return this.m_Radius;
			}
		}

		/// <summary>
		/// Gets the rotation rate, in degrees per second.
		/// </summary>
		public virtual float RotateSpeed {
			get {
				return this.m_RotateSpeed;
			}
		}

		/// <summary>
		/// Gets the shiny prefab.
		/// </summary>
		public virtual GameObject ShinyPrefab {
			get {
				return this.m_ShinyPrefab;
			}
		}

		/// <summary>
		/// Gets the transform component.
		/// </summary>
		public virtual Transform Transform {
			get {
				this.m_Transform = this.m_Transform ?? this.GetComponent<Transform>();
				return this.m_Transform;
			}
		}

		/// <summary>
		/// Gets the auto-destruct wall position.
		/// </summary>
		public virtual float WallZ {
			get {
				return this.m_WallZ;
			}
		}


		/// <summary>
		/// Resets to the default state.
		/// </summary>
		public virtual void Reset () {
			this.m_RotateSpeed = 90.0f;
			this.m_ShinyCount = 20;
			this.m_WallZ = 5.0f;
			this.m_Radius = 0.55f;
			// The normalized default is about (0.577, -0.577, 0.577).
			this.m_LightDirection = new Vector3(1.0f, -1.0f, 1.0f).normalized;
		}


		/// <summary>
		/// Spawns the shinies as the first frame activates.
		/// </summary>
		protected virtual void Start () {
			this.m_LightDirection.Normalize();
			
			if (Game.IsSlowDevice) {
				// Slow devices get half the shinies, rounded down: 20 becomes 10.
				this.m_ShinyCount /= 2;
			}
			
			this.Shinies = new List<MirrorballProjection>(this.m_ShinyCount);
			for (int index = 0; index < this.m_ShinyCount; index++) {
				var item = GameObject.Instantiate<GameObject>(this.ShinyPrefab);
				var transform = item.transform;
				transform.parent = this.Transform;
				// Each shiny starts at a random point on a sphere of Radius around the ball's
				// center; parenting makes the ball's spin carry it.
				transform.localPosition = UnityEngine.Random.onUnitSphere * this.Radius;
				
				var projection = item.GetComponentInChildren<MirrorballProjection>();
				// Each projection is given this ball before the ball starts updating it.
				projection.Initialize(this);
				this.Shinies.Add(projection);
			}
		}

		/// <summary>
		/// Rotates the mirrorball and updates the shinies when visible.
		/// </summary>
		protected virtual void Update () {
			// Away from the camera the ball stops spinning and its shinies are not updated.
			if (this.IsVisible) {
				var rotate = this.Transform.localEulerAngles;
				// At the default 90 degrees per second one full turn takes 4 s.
				rotate.y = MathUtil.WrappedAngle(rotate.y + this.RotateSpeed * Time.deltaTime);
				this.Transform.localEulerAngles = rotate;
				
				foreach (var shiny in this.Shinies) {
					shiny.ManualUpdate();
				}
			}
		}

		/// <summary>
		/// Draws a helper gizmo when the GameObject is selected which indicates the light direction.
		/// </summary>
		protected virtual void OnDrawGizmosSelected () {
			Gizmos.color = Color.yellow;
            // A 3 m ray drawn opposite the light direction, pointing back toward where the light
            // comes from.
            Gizmos.DrawRay(this.Transform.position, this.LightDirection.normalized * -3);
		}


        /// <summary>
        /// Determines whether the mirrorball is visible based on where the camera is located.
        /// </summary>
        protected bool IsVisible
        {
            get
            {
                if (WorldSceneController.Current && WorldSceneController.Current.CameraController)
                {
                    var cameraX = WorldSceneController.Current.CameraController.Transform.position.x;
                    // Visible here means within 10 m of the camera along x; y and the renderer
                    // state are not considered.
                    return Mathf.Abs(this.Transform.position.x - cameraX) < 10.0f;
                }

                // Without a current scene or camera controller the ball counts as not visible and
                // stays still.
                return false;
            }
        }

		/// <summary>
		/// Gets or sets the shinies.
		/// </summary>
		protected List<MirrorballProjection> Shinies { get; set; }


		/// <summary>
		/// The rotation rate, in degrees per second.
		/// </summary>
		[SerializeField]
		protected float m_RotateSpeed;

		/// <summary>
		/// Number of shiny particles to spawn.
		/// </summary>
		[SerializeField]
		protected int m_ShinyCount;

		/// <summary>
		/// The shiny prefab.
		/// </summary>
		[SerializeField]
		protected GameObject m_ShinyPrefab;


		/// <summary>
		/// The radius of the orbit path.
		/// </summary>
		[SerializeField]
		protected float m_Radius;

		/// <summary>
		/// The auto-destruct wall position.
		/// </summary>
		[SerializeField]
		protected float m_WallZ;

		/// <summary>
		/// The unnormalized direction of the light.
		/// </summary>
		[SerializeField]
		protected Vector3 m_LightDirection;


		/// <summary>
		/// The transform component.
		/// </summary>
		[NonSerialized]
		protected Transform m_Transform;
	}
}

/*
 * Draws a tentacle as a cubic Bezier curve from a movable start point through two control points
 * to an end point, sampled each frame into a flat ribbon mesh whose width narrows from m_StartSize
 * toward m_EndSize. The start point is where a bottle attaches. While idle it is driven by the
 * Animator. For reaching, following or returning, the Animator is disabled and coroutines or the
 * bottle's position move the start point, with SavedStartPointPosition recording the rest position
 * to come back to. A static set of enabled tentacles lets the Bottle setter pass a displaced
 * bottle to another tentacle. Update also requests a new bottle after more than five seconds
 * without one.
 */
using Babies.Activity;
using SagoEasing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Babies.Drink {

public class Tentacle : MonoBehaviour
{
	public enum TentacleId { UpperLeft, UpperRight, LowerLeft, LowerRight }
	protected enum TentacleState { Idle, FollowingBottle, ReturingToIdle, RetrievingNewBottle }

	[SerializeField] protected TentacleId m_TentacleIdentifier;

    /// <summary>
    /// Local offset from m_StartPoint, turned into world space by AttachPoint.
    /// </summary>
    [SerializeField] protected Vector3 m_AttachOffset;
	[SerializeField] protected float m_AttachAngle;
	[SerializeField] public Transform m_StartPoint;
	[SerializeField] protected Transform m_EndPoint;
	[SerializeField] protected Transform m_ControlPointA;
	[SerializeField] protected Transform m_ControlPointB;

	[SerializeField] protected GameObject m_Joint;
	[SerializeField] protected GameObject m_Segment;

	/// <summary>
	/// Sizes the curve sample arrays on their first access. Later changes do not resize them, and
	/// at least two points are needed for a curve span and a mesh segment.
	/// </summary>
	[SerializeField, Range(0, 100)] protected int m_NumberOfJoints;

	[SerializeField, Range(0, 50)] protected float m_StartSize;
	[SerializeField, Range(0, 50)] protected float m_EndSize;

	[SerializeField, Range(0, 3)] protected float m_StartTime;

	[SerializeField] public bool m_Flipped;

	/// <summary>
	/// Seconds this tentacle has gone without a bottle; reset whenever one is assigned.
	/// </summary>
	protected float BottleRespawnSafeguardTimer = 0f;

	[NonSerialized] protected Transform m_Transform;

	[NonSerialized] protected Vector2[] m_CurvePoints;
	[NonSerialized] protected Vector2[] m_CurveTangents;
	[NonSerialized] protected TentacleJoint[] m_TentacleJoints;
	[NonSerialized] protected TentacleSegment[] m_TentacleSegment;
	[NonSerialized] protected Animator m_Animator;
	[NonSerialized] protected Bottle m_Bottle;

	/// <summary>
	/// Shared by every instance. A tentacle is added in OnEnable and removed in OnDisable, so only
	/// enabled tentacles can take over a bottle.
	/// </summary>
	protected static HashSet<Tentacle> s_All = new HashSet<Tentacle>();

	public static HashSet<Tentacle> All { get { return s_All; } }
	public Vector3 AttachPoint { get { return m_StartPoint.TransformPoint(m_AttachOffset); } }

	public float AttachAngle { get { return m_AttachAngle + RandomAttachAngleOffset; } }
	/// <summary>
	/// When a different bottle replaces a non-null one, the old bottle is handed to the tentacle
	/// that currently has the new bottle (a swap), or else to any other tentacle with no bottle.
	/// The other tentacle's field is written directly so its setter does not run again.
	/// </summary>
	public Bottle Bottle { get { return m_Bottle; } set { Bottle oldBottle = m_Bottle, newBottle = value; if (oldBottle != newBottle) { if (oldBottle) { var tentacle = All.FirstOrDefault(t => t.Bottle == newBottle); if (!tentacle) { tentacle = All.FirstOrDefault(t => t != this && (t.Bottle == null)); } if(tentacle) { tentacle.m_Bottle = oldBottle; } else { Debug.LogError("No tentacle to watch old bottle", oldBottle); } } m_Bottle = newBottle; } } }
	public Vector3 EndPoint { get { return m_EndPoint.position; } }
	public Vector3 ControlPointA { get { return m_ControlPointA.position; } }
	public Vector3 ControlPointB { get { return m_ControlPointB.position; } }
    /// <summary>
    /// True only when the bottle exists, is in the AttachedToTentacle state, and names this
    /// tentacle as its holder.
    /// </summary>
    public bool IsHoldingBottle { get { return Bottle && (Bottle.State == Bottle.BottleState.AttachedToTentacle) && (Bottle.Tentacle == this); } }
	public virtual DrinkSceneController Scene { get { return ActivitySceneController.Current as DrinkSceneController; } }
	public virtual Vector3 StartPoint { get { return m_StartPoint.position; } }
	public virtual Transform StartTransform { get { return m_StartPoint; } }
	public virtual TentacleId TentacleIdentifier { get { return m_TentacleIdentifier; } }
	public virtual Transform Transform { get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; } }

	/// <summary>
	/// Cancels any reach or return coroutine. The rest position and the start point's offset from
	/// the bottle are captured only if the Animator was still running; mid-motion, the earlier
	/// saved values are kept.
	/// </summary>
	public void StartFollowingBottle() {

		StopAllCoroutines();

		if (Animator.enabled) {
			Animator.enabled = false;
			SavedStartPointPosition = m_StartPoint.position;
			BottleToStartPointOffset = SavedStartPointPosition - Bottle.Transform.position;
		}
		IsFollowingBottle = true;
		State = TentacleState.FollowingBottle;
	}

	protected Coroutine ReachForBottleCoroutine { get; set; }

	/// <summary>
	/// Restarts the reach from scratch. The interrupt flag is cleared so an earlier stop request
	/// does not reverse the new reach at once.
	/// </summary>
	public void StartReachForBottleTimer() {
		StopAllCoroutines();
		IsInterruptingBottleReach = false;
		ReachForBottleCoroutine = StartCoroutine(ReachForBottle());
	}

	/// <summary>
	/// Only sets a flag. ReachForBottle reads it on its next frame and reverses only while still on
	/// the outward leg.
	/// </summary>
	public void StopReachForBottleTimer() {
		IsInterruptingBottleReach = true;
	}

	/// <summary>
	/// Any current bottle is killed before a new one is spawned by the scene, attached here and
	/// reported to the PuppetMaster.
	/// </summary>
	public void SpawnBottle() {
		if (Bottle) {
			Bottle.Die();
		}

		RandomizeAttachAngle();

        GameObject newBottle = Scene.SpawnBottle();
        // Assigning through the property runs the setter's hand-off logic if an old bottle is
        // still referenced.
        Bottle = newBottle.GetComponent<Bottle>();
        Bottle.Attach(this, true);
		Scene.PuppetMaster.OnNewBottle(Bottle);
	}

	public void StartNewBottleAnimation() {
		Animator.SetTrigger("NewBottle");
	}

	/// <summary>
	/// Writes the field directly, so no hand-off to another tentacle happens, and only when the
	/// given bottle is the current one.
	/// </summary>
	public void ClearBottle(Bottle bottle) {
		if (Bottle == bottle) {
			m_Bottle = null;
		}
	}
	#region Unity messages
	protected void OnEnable() {
		Register(this);
	}

	protected void OnDisable() {
		Deregister(this);
	}

	protected void Start() {
		Initialize();
	}

	/// <summary>
	/// The curve and mesh are rebuilt before FollowBottle moves the start point, so this frame's
	/// mesh shows the position from before the follow step.
	/// </summary>
	protected void Update() {
		UpdateCurveData();
		UpdateJointPositions();
		UpdateMesh();

		FollowBottle();

		if (Input.GetKeyDown(KeyCode.Q)) {
			StartNewBottleAnimation();
		}

		// With no bottle for more than 5 s, the new-bottle animation is triggered and the timer
		// restarts, so it retries every 5 s until a bottle arrives.
		if (Bottle) {
			BottleRespawnSafeguardTimer = 0f;
		}
		else {
			BottleRespawnSafeguardTimer += Time.deltaTime;

			if (BottleRespawnSafeguardTimer > 5f) {
				StartNewBottleAnimation();
				BottleRespawnSafeguardTimer = 0f;
			}
		}
	}
	#endregion
	#region Protected vars
	/// <summary>
	/// These arrays are created lazily with m_NumberOfJoints entries, so curve and mesh code can
	/// use them before Initialize.
	/// </summary>
	protected Vector2[] CurvePoints { get { m_CurvePoints = m_CurvePoints ?? new Vector2[m_NumberOfJoints]; return m_CurvePoints; } }
	
	protected Vector2[] CurveTangents { get { m_CurveTangents = m_CurveTangents ?? new Vector2[m_NumberOfJoints]; return m_CurveTangents; } }
	
	protected TentacleJoint[] TentacleJoints { get { m_TentacleJoints = m_TentacleJoints ?? new TentacleJoint[m_NumberOfJoints]; return m_TentacleJoints; } set { m_TentacleJoints = value; } }
	
	protected TentacleSegment[] TentacleSegments { get { m_TentacleSegment = m_TentacleSegment ?? new TentacleSegment[m_NumberOfJoints - 1]; return m_TentacleSegment; } }
	
	protected Animator Animator { get { m_Animator = m_Animator ?? GetComponent<Animator>(); return m_Animator; } }

	protected Vector3 SavedStartPointPosition { get; set; }
	protected Vector3 BottleToStartPointOffset { get; set; }
	public bool IsFollowingBottle { get; protected set; }
	protected TentacleState State { get; set; }
	protected float RandomAttachAngleOffset { get; set; }
	protected bool IsInterruptingBottleReach { get; set; }
	#endregion

	#region Mesh
	protected Mesh Mesh { get; set; }
	protected Vector3[] MeshVertices { get; set; }
	#endregion

	#region Private methods
	protected static void Register(Tentacle tentacle) {
		All.Add(tentacle);
	}

	protected static void Deregister(Tentacle tentacle) {
        All.Remove(tentacle);
    }
	
	/// <summary>
	/// Builds the rendering pieces once in Start. Only joint 0 is instantiated, and it tracks the
	/// curve's first point.
	/// </summary>
	protected void Initialize() {
		RandomIdleBlend();

		Transform jointContainer = new GameObject().transform;
		jointContainer.name = "Joints";
		jointContainer.parent = Transform;
		jointContainer.localScale = Vector3.one;
		
		UpdateCurveData();

		Vector2 position = CurvePoints[0];
		var joint = Instantiate(m_Joint, position, Quaternion.identity);
		TentacleJoints[0] = joint.GetComponent<TentacleJoint>();
		var  tentacleJoint = TentacleJoints[0];
		tentacleJoint.Transform.parent = jointContainer;
		tentacleJoint.Transform.localScale = new Vector3(m_StartSize, m_StartSize, m_StartSize * 1.1f);
		tentacleJoint.name = "Joint0";


		Mesh = new Mesh();
		Mesh.name = "Dynamic Tentacle Mesh";
		// Two vertices per curve point, one on each side of the curve.
		MeshVertices = new Vector3[2 * CurvePoints.Length];
		int[] triangles = new int[6 * (CurvePoints.Length - 1)];

		UpdateMeshVertices();

		// Each span between points i-1 and i becomes two triangles. For 3 points the indices are
		// 0,1,2, 2,1,3, 2,3,4 and 4,3,5, using 6*(3-1)=12 entries.
		for (var i = 1; i < CurvePoints.Length; ++i) {
			var faceOffset = 6 * (i - 1);
			triangles[faceOffset + 0] = i * 2 - 2;
			triangles[faceOffset + 1] = i * 2 - 1;
			triangles[faceOffset + 2] = i * 2;

			triangles[faceOffset + 3] = triangles[faceOffset + 2];
			triangles[faceOffset + 4] = triangles[faceOffset + 1];
			triangles[faceOffset + 5] = i * 2 + 1;
		}

		Mesh.Clear();
		Mesh.vertices = MeshVertices;
		Mesh.triangles = triangles;
		Mesh.RecalculateBounds();

		GameObject meshContainerObject = new GameObject("Tentacle Mesh");
		var meshTransform = meshContainerObject.transform;
		meshTransform.parent = Transform;
		// Vertices are filled from world-space curve points, so the container is placed at the
		// world origin.
		meshTransform.position = Vector3.zero;
		meshTransform.localScale = new Vector3(meshTransform.localScale.x, meshTransform.localScale.y, 3f);
		var meshRenderer = meshContainerObject.AddComponent<MeshRenderer>();
		meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		meshRenderer.receiveShadows = false;
		// The material is read from the joint template before the templates are destroyed below.
		meshRenderer.sharedMaterial = m_Joint.GetComponentInChildren<Renderer>().sharedMaterial;
		var meshFilter = meshContainerObject.AddComponent<MeshFilter>();
		meshFilter.sharedMesh = Mesh;

		// The joint and segment template objects are destroyed here, so nothing may use m_Joint or
		// m_Segment after Initialize.
		Destroy(m_Joint);
		Destroy(m_Segment);

		State = TentacleState.Idle;

		// A tentacle that starts without a bottle requests one straight away.
		if (Bottle == null) {
			StartNewBottleAnimation();
		}
	}

	protected void UpdateJointPositions() {
		TentacleJoints[0].Transform.position = CurvePoints[0];
	}

	protected void UpdateMeshVertices() {
		if (MeshVertices != null) {
			for (int i = 0; i < CurvePoints.Length; i++) {
				// Width goes from m_StartSize at point 0 toward m_EndSize, but is divided by
				// Length rather than Length-1. With 10 points, the last point uses 9/10 of the
				// way. It is halved because the width is split across both sides.
				var scale = Mathf.Lerp(m_StartSize, m_EndSize, i / (float)CurvePoints.Length) * 0.5f;
				// Rotating the tangent by -90 degrees gives the side direction along which both
				// edge vertices are offset.
				var faceDirection = new Vector2(CurveTangents[i].y, -CurveTangents[i].x);
				MeshVertices[i * 2] = CurvePoints[i] + scale * faceDirection;
				MeshVertices[i * 2 + 1] = CurvePoints[i] - scale * faceDirection;
			}
		}
	}
	
	protected void UpdateMesh() {
		if (!Mesh) { return; }
		UpdateMeshVertices();
		Mesh.vertices = MeshVertices;
		Mesh.RecalculateBounds();
	}

	protected void UpdateCurveData() {
		// For 5 points the span is 0.25, giving t = 0, 0.25, 0.5, 0.75 and 1.
		var span = 1f / (CurvePoints.Length - 1);
		var t = 0f;
		
		for (var i = 0; i < CurvePoints.Length; i++) {
			CurvePoints[i] = EvaluateCurve(t);
			
			// Point 0 uses a forward difference of 0.01. Every other point looks back by 0.01, so
			// it never samples past t=1.
			if (i == 0) {
				CurveTangents[i] = (EvaluateCurve(t + 0.01f) - CurvePoints[i]).normalized;
			}
			
			else {
				CurveTangents[i] = (CurvePoints[i] - EvaluateCurve(t - 0.01f)).normalized;
			}
			
			t += span;
		}
	}

	protected Vector2 EvaluateCurve(float t) {
		return EvaluateBezier(t, StartPoint, ControlPointA, ControlPointB, EndPoint);
	}

	/// <summary>
	/// Cubic Bernstein form: at t=0 it returns start, at t=1 it returns end. The Vector3 arguments
	/// lose their z when converted to Vector2.
	/// </summary>
	protected static Vector2 EvaluateBezier(float t, Vector2 start, Vector2 control0, Vector2 control1, Vector2 end) {
		var t2 = t * t;
		var oneMinusT = 1f - t;
		var oneMinusT2 = oneMinusT * oneMinusT;
		return oneMinusT2 * oneMinusT * start + 3f * oneMinusT2 * t * control0 + 3f * oneMinusT * t2 * control1 + t2 * t * end;
	}

	/// <summary>
	/// Keeps the start point at the bottle plus the offset captured in StartFollowingBottle, with
	/// its own z unchanged, then checks whether to let go.
	/// </summary>
	protected void FollowBottle() {
		if (IsFollowingBottle) {
			var bottlePosition = Bottle.Transform.position + BottleToStartPointOffset;
			Vector3 position = new Vector3(bottlePosition.x, bottlePosition.y, m_StartPoint.position.z);

			m_StartPoint.position = position;
			CheckForBreak();
			CheckForTouch();
		}
	}

	protected void CheckForBreak() {
		// If the start point is dragged more than 0.875 world units (in x and y) from its rest
		// position, the tentacle drops the bottle and springs back.
		const float BreakDistance = 0.875f;
		var distance = Vector2.Distance(m_StartPoint.position, SavedStartPointPosition);
		
		if (distance > BreakDistance) {
			IsFollowingBottle = false;
			// The bottle is moved under the tentacle's parent before Detach, so it stops moving
			// with this tentacle's hierarchy.
			Bottle.Transform.parent = Transform.parent;
			Bottle.Detach();
			StartCoroutine(ReturnToIdle());
		}
	}

	/// <summary>
	/// Once the bottle reports no touch, the tentacle stops following and returns to rest while
	/// keeping the bottle.
	/// </summary>
	protected void CheckForTouch() {
		if(Bottle.Touch == null) {
			IsFollowingBottle = false;
			StartCoroutine(ReturnToIdle());
		}
	}

	#region Coroutines
	protected IEnumerator ReturnToIdle() {
		State = TentacleState.ReturingToIdle;
		var start = m_StartPoint.position;
		var target = SavedStartPointPosition;
		// Farther returns last longer. At the break distance of 0.875 this gives 1.5 + 0.175 =
		// 1.675 s of elastic ease-out.
		float duration = 1.5f + 0.2f * Vector2.Distance(start, target);
		float elapsed = 0f;
		while (elapsed < duration) {
			var lerp = elapsed / duration;
			var lerpPosition = Elastic.EaseOut(start, target, lerp);
			m_StartPoint.position = lerpPosition;
			elapsed += Time.deltaTime;
			yield return null;
		}
		// The Animator takes over the start point again only after the return has run its full
		// duration.
		Animator.enabled = true;
		State = TentacleState.Idle;
	}

	/// <summary>
	/// Moves the start point to the bottle over 0.5 s with a sine ease. It attaches the bottle at
	/// the turning point, then eases back over another 0.5 s.
	/// </summary>
	protected IEnumerator ReachForBottle() {
		if (Animator.enabled) {
			Animator.enabled = false;
			SavedStartPointPosition = m_StartPoint.position;
		}

		var start = m_StartPoint.position;
		// Uses the offset from the last StartFollowingBottle call, and the start point's current
		// z.
		var target = Bottle.Transform.position + BottleToStartPointOffset;
		target = new Vector3(target.x, target.y, start.z);
		var duration = 0.5f;
		var elapsed = 0f;

		var isHeadingBack = false;

		RandomizeAttachAngle();

		// The loop also ends if the bottle is destroyed mid-reach.
		while (elapsed < duration && Bottle) {
			var lerp = elapsed / duration;
			var lerpPosition = Sine.EaseInOut(start, target, lerp);
			m_StartPoint.position = lerpPosition;
			elapsed += Time.deltaTime;

			// At the end of the outward leg, the endpoints are swapped and elapsed is reset, so
			// the same loop animates the return while carrying the bottle.
			if (elapsed > duration && !isHeadingBack) {
				elapsed = 0f;
				var temp = start;
				start = target;
				target = temp;
				isHeadingBack = true;
				Bottle.Attach(this, false);
				DrinkSoundController.Instance.DennisPickup();
			}

			// An interrupt on the outward leg turns back from wherever the start point is now,
			// without attaching the bottle.
			if (IsInterruptingBottleReach && !isHeadingBack) {
				elapsed = 0f;
				var temp = start;
				start = m_StartPoint.position;
				target = temp;
				isHeadingBack = true;
				IsInterruptingBottleReach = false;
			}
			
			yield return null;
		}

		Animator.enabled = true;

		// An empty bottle that is held after the reach triggers a new-bottle animation.
		if (Bottle && IsHoldingBottle && Bottle.IsEmpty) {
			StartNewBottleAnimation();
		}
	}
	#endregion

	protected void RandomIdleBlend() {
		float t = UnityEngine.Random.value;
		Animator.SetFloat("IdleBlend", t);
	}

	protected void RandomizeAttachAngle() {
		// Unflipped tentacles tilt between -25 and 0 degrees and flipped ones between 0 and 25;
		// AttachAngle adds this to m_AttachAngle.
		RandomAttachAngleOffset = m_Flipped ? UnityEngine.Random.Range(0f, 25f) : UnityEngine.Random.Range(-25f, 0f);
	}
	#endregion
}

} // namespace Babies.Drink

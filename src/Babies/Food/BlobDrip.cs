/*
 * A drip of food that grows in from zero, then falls freely, stretching and turning along its
 * velocity, and finally shrinks and destroys itself. Drip starts the sequence. DripAsync scales it
 * up to 2 over 0.5 s with a back ease, then sets IsFree. Free drips get a velocity decrement each
 * frame in Update. LateUpdate orients and squashes the mesh from Velocity. ScaleDownAsync waits a
 * random 0.4–0.6 s, then shrinks the drip to zero over 0.2 s.
 */
using SagoEasing;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Babies.Food {

public class BlobDrip : MonoBehaviour
{
	[SerializeField] public Transform MeshContainer;
	[SerializeField] public MeshRenderer MeshRenderer;

	private FoodBlob FromBlob { get; set; }

	private Material Mat { get; set; }
    private Vector3 PreviousPosition { get; set; }
	private Vector2 PositionVelocity { get; set; }
	private Vector2 SwingOffset { get; set; }
	private Vector2 Velocity { get; set; }

    public bool IsFree { get; private set; }

    void Start()
    {
		IsFree = false;
		PreviousPosition = transform.position;
	}

	void Update()
	{
		if (IsFree) {
			UpdateDrip();
		}
	}

	void LateUpdate()
	{
		if (IsFree) {
			UpdateRotation();
			UpdateScale();
		}
	}

	public void Drip(FoodBlob fromBlob)
	{
		FromBlob = fromBlob;
		this.transform.localScale = Vector3.zero;

		this.MeshRenderer.material = FromBlob.BowlController.GetMaterial();

		StartCoroutine(DripAsync());
	}

	public void UpdateDrip() {
		if (IsFree) {
			// A fixed 0.001 is taken from the vertical speed every frame, not scaled by deltaTime.
			PositionVelocity -= Vector2.up * 0.001f;

			transform.position += (Vector3)PositionVelocity;

			Velocity = PositionVelocity;
		}
		else {
			// Used when called while not yet free: the drip swings under its blob, with velocity
			// taken from the blob's movement since the last call.
			Velocity = FromBlob.Transform.position - PreviousPosition;
			var pushPower = 0.11f;

			Vector2 p = SwingOffset;

			p.x = Mathf.MoveTowards(p.x, Mathf.Clamp(-Velocity.x * 2, -pushPower, pushPower), Time.deltaTime);

			// Vertical offset follows a sine of the horizontal offset. Centred (x=0) it sits
			// lowest, at -0.11. At x=±0.11 it rises to 0, like a pendulum.
			p.y = Mathf.MoveTowards(p.y, -Mathf.Sin(Mathf.InverseLerp(-pushPower, pushPower, p.x) * Mathf.PI) * pushPower, Time.deltaTime);

			SwingOffset = p;

			transform.position = FromBlob.Transform.position + (Vector3)SwingOffset;

			PreviousPosition = FromBlob.Transform.position;
		}
	}
	
	IEnumerator DripAsync()
	{
		float scaleTimer = 0f;
		float scaleTime = 0.5f;

		while (scaleTimer <= scaleTime)
		{
			float scaleVal = Back.EaseOut(0f, 2f, scaleTimer / scaleTime, 3f);
			this.transform.localScale = Vector3.one * scaleVal;
			scaleTimer += Time.deltaTime;
			yield return null;
		}

		IsFree = true;

		// Falling begins from the last Velocity. x is mirrored, quartered and clamped to ±0.1, and
		// y is kept.
		PositionVelocity = new Vector2(Mathf.Clamp(-Velocity.x * 0.25f, -0.1f, 0.1f), Velocity.y);

		StartCoroutine("ScaleDownAsync");

		yield break;
	}

	IEnumerator ScaleDownAsync()
	{
		float waitTime = UnityEngine.Random.Range(0.4f, 0.6f);

		yield return new WaitForSeconds(waitTime);

		float startScale = transform.localScale.x;

		float scaleTimer = 0f;
		float scaleTime = 0.2f;

		while (scaleTimer < scaleTime)
		{
			float delta = (scaleTimer / scaleTime);

			float scaleVal = 1f - Mathf.Clamp01(delta);

			this.transform.localScale = Vector3.one * startScale * scaleVal;

			scaleTimer += Time.deltaTime;

			yield return null;
		}

		Destroy(gameObject);

		yield break;
	}

	private void UpdateRotation() {
		if (Velocity.magnitude > 0.005f) {
			float rot = Mathf.Atan2(Velocity.y, Velocity.x) * Mathf.Rad2Deg;
			// r is the change in the container's angle, reversed.
			float r = MeshContainer.eulerAngles.z - rot;

			MeshContainer.eulerAngles = new Vector3(0, 0, rot);

			// The renderer is turned back by the same change, so if it sits under MeshContainer
			// its world rotation stays put while the stretch axis follows the velocity.
			MeshRenderer.transform.eulerAngles += new Vector3(0, 0, r);
		}
	}

	private void UpdateScale() {
		if (Velocity.magnitude > 0) {
			// Faster drips squash more along y, down to 0.75, and widen in x by the same amount.
			// At speed 0.02, y is 0.86 and x is 1.14.
			float yScale = Mathf.Max(1.0f - (Velocity.magnitude * 7.0f), 0.75f);
			float xScale = 1.0f + (1.0f - yScale);
			MeshContainer.localScale = new Vector3(xScale, yScale, 1.0f);
		}
	}
}

} // namespace Babies.Food

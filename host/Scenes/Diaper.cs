// Diaper: the diaper fills, the player pulls it off and bins it, wipes the stain with a tissue from the box and
// bins the tissue; the robot brings a clean diaper and it starts over. Baby at the centre, box left, bin right.
using System.Collections.Generic;
using Babies.Diaper;
using BabyPuppet;
using MelvoRo;
using SagoAudio;
using SagoTouch;
using UnityEngine;

namespace Host {
	public static partial class Scenes {
		/// <summary>
		/// A shared anchor: the sparkle and the choosers are placed at it, and the stain is placed
		/// at an offset from it.
		/// </summary>
		static readonly Vector3 DiaperBaby = new Vector3(0f, -1.8f, 0f); // the hips

		/// <summary>
		/// Builds the whole scene under one Diaper root. The controller is made first so that every
		/// later piece (overlays, dirty diaper, stain, box, bin) can be handed it as
		/// SceneController.
		/// </summary>
		static void Diaper() {
			Services();
			GameObject root = Build.Object("Diaper");
			Build.Camera(root.transform);
			DiaperSceneController controller = Build.Add<DiaperSceneController>(root);

			GameObject master = Build.Object("PuppetMaster", root.transform);
			Build.Add<PuppetMaster>(master);
			Build.Add<ParticleSystem>(Build.Object("Sparkle", master.transform, DiaperBaby));
			// Pairs each event name with a face behaviour type. The loop below finds the
			// DiaperFillFaceBehaviour that OnDiaperFill brings under master, and nothing else has
			// that type.
			Choosers(master.transform, DiaperBaby, ("OnSceneEnter", typeof(FollowFaceBehaviour)), ("OnDiaperFill", typeof(DiaperFillFaceBehaviour)),
				("OnPostDiaperFill", typeof(FollowFaceBehaviour)), ("AvoidDiaper", typeof(AvoidFaceBehaviour)), ("LookAtDirtyDiaper", typeof(FollowFaceBehaviour)),
				("OnDisposeDiaper", typeof(FollowFaceBehaviour)), ("OnGetTissue", typeof(FollowFaceBehaviour)), ("OnWipe", typeof(FollowFaceBehaviour)),
				("OnClean", typeof(ForwardFaceBehaviour)), ("OnTissueDispose", typeof(FollowFaceBehaviour)), ("OnNewDiaper", typeof(ForwardFaceBehaviour)),
				("OnPoke", typeof(ForwardFaceBehaviour)), ("OnNeglect", typeof(ForwardFaceBehaviour)));
			// The fuss plays its In once (1.5 s) and then gives the face back.
			foreach (DiaperFillFaceBehaviour fill in master.GetComponentsInChildren<DiaperFillFaceBehaviour>(true))
				foreach (FaceExpression e in fill.Expressions) {
					e.SkipOut = true;
					foreach (FacePartAnimation part in e.FacePartAnimations) {
						MeshAnimation first = part.GetMeshAnimation(FacePartAnimationKey.In);
						// A new array of 18 holds only nulls, so ConvertAll fills it with 18
						// separate empty frames. Face parts whose In lookup gives nothing are left
						// as they are.
						if (first) first.Frames = System.Array.ConvertAll(new MeshAnimationFrame[18], f => new MeshAnimationFrame());
					}
				}

			// Each baby's worn diaper over its hips, under its chooser: the scene controller finds the picked baby's.
			foreach (BabyName baby in System.Enum.GetValues(typeof(BabyName))) {
				// Expects a child named after each BabyName value plus " Chooser", for example
				// "Robin Chooser". Every enum value needs one, because each value gets an overlay.
				Transform chooser = master.transform.Find(baby + " Chooser");
				GameObject overlay = Build.Object("Diaper Overlay", chooser, new Vector3(0f, 0f, -0.1f));
				MeshAnimator worn = Build.Animator(overlay.transform, "Worn Diaper", 1.2f, 0.6f, 12, 12, false, false);
				worn.transform.localPosition = new Vector3(0f, 0.1f, 0f);
				GameObject stretch = Build.Quad(Build.Object("Diaper Stretch", overlay.transform, new Vector3(0f, 0.45f, 0f)), 1.1f, 0.15f);
				MeshAnimator particles = Build.Animator(overlay.transform, "Diaper Particles", 0.8f, 0.4f, 12, 12, false, false);
				particles.transform.localPosition = new Vector3(0f, -0.3f, -0.01f);
				Transform center = Build.Object("Diaper Center", overlay.transform, new Vector3(0f, 0.1f, 0f)).transform;
				Build.Add<TouchArea>(overlay, t => t.Priority = 20); // above the puppet's handles
				Build.Add<DiaperOverlay>(overlay, o => {
					o.SceneController = controller;
					// The torso path under the chooser is "<baby>/Body/Torso", for example
					// "Robin/Body/Torso" for BabyName.Robin.
					o.BodyPart = chooser.Find(baby + "/Body/Torso").GetComponent<BodyPart>();
					o.DiaperCenter = center;
					o.DiaperStretchMesh = stretch.transform;
					o.DiaperAnimator = worn;
					o.ParticleAnimator = particles;
				});
			}

			// The loose diaper the pull makes: a hidden template.
			GameObject dirty = Build.Object("Dirty Diaper", root.transform);
			Transform container = Build.Object("Mesh Container", dirty.transform).transform;
			GameObject dirtyArt = Build.Quad(Build.Object("Diaper Renderer", container), 1.2f, 0.6f);
			Transform dirtyOverlap = Build.Object("Trashcan Overlap", dirty.transform, new Vector3(0f, -0.2f, 0f)).transform;
			Build.Add<DirtyDiaper>(dirty, d => {
				d.SceneController = controller;
				d.MeshContainer = container;
				d.DiaperRenderer = dirtyArt.transform;
				d.RegularMaterial = DiaperMaterial("Diaper");
				d.MaskedMaterial = DiaperMaterial("Diaper Masked");
				d.TrashcanOverlap = dirtyOverlap;
			});
			// Turned off only after DirtyDiaper has its references, and then kept by the
			// controller as DirtyDiaperObject.
			dirty.SetActive(false);
			controller.DirtyDiaperObject = dirty;

			// The stain on the baby's bottom, clear until the diaper fills; a tissue wipes it through its trigger.
			GameObject stain = Build.Quad(Build.Object("Stain", root.transform, DiaperBaby + new Vector3(0f, 0.1f, -0.05f)), 1f, 0.5f);
			stain.GetComponent<MeshRenderer>().sharedMaterial = DiaperMaterial("Stain", 0f);
			// A trigger of the same 1 by 0.5 size as the quad. Overlaps with the tissue's trigger
			// are reported without either body pushing the other.
			Build.Add<BoxCollider2D>(stain, c => { c.size = new Vector2(1f, 0.5f); c.isTrigger = true; });
			Build.Add<StainController>(stain, s => {
				s.SceneController = controller;
				// Three stain shapes of different sizes. The first is the same size as the quad
				// built above.
				s.StainMeshes = new[] { Build.QuadMesh(1f, 0.5f), Build.QuadMesh(0.8f, 0.45f), Build.QuadMesh(0.9f, 0.4f) };
			});

			DiaperTissueBox(root.transform, controller);
			DiaperTrashcan(root.transform, controller);

			// The robot's hand slides in from the right with the clean diaper.
			GameObject hugbot = Build.Object("Hugbot", root.transform, new Vector3(7f, -1.4f, -0.5f));
			Mesh closed = Build.QuadMesh(0.6f, 0.6f), open = Build.QuadMesh(0.8f, 0.6f);
			closed.name = "Closed Hand";
			open.name = "Open Hand";
			// Built at the closed mesh's 0.6 by 0.6 size. Its MeshFilter is what HugbotController
			// gets together with the closed and open meshes.
			GameObject hand = Build.Quad(Build.Object("Hand", hugbot.transform), 0.6f, 0.6f);
			GameObject clean = Build.Quad(Build.Object("Clean Diaper", hugbot.transform, new Vector3(-0.5f, -0.2f, -0.01f)), 1.2f, 0.6f);
			clean.SetActive(false);
			Build.Add<HugbotController>(hugbot, h => {
				h.HugbotMeshFilter = hand.GetComponent<MeshFilter>();
				h.HugbotClosedHand = closed;
				h.HugbotOpenHand = open;
				// From repeats the robot's own start point (7, -1.4, -0.5). To stops the hand at x
				// 1.3, right of the baby at x 0.
				h.From = Build.Object("Hugbot From", root.transform, new Vector3(7f, -1.4f, -0.5f)).transform;
				h.To = Build.Object("Hugbot To", root.transform, new Vector3(1.3f, -1.4f, -0.5f)).transform;
				h.CleanDiaper = clean;
			});

			GameObject sound = Build.Object("Sound", root.transform);
			Build.Add<DiaperSoundController>(sound);
			Build.Add<AudioSet>(sound, s => {
				foreach (string name in new[] { "Grab Tissue", "Trash Open", "Trash Close", "Hugbot", "Tissue Crumple", "Trash Drop Item",
					"Grab Dirty Diaper", "Wipe", "Sparkle", "Throw Away", "New Diaper" }) Build.Sound(s, name);
				// Wipe is the only looping sound. This lookup by name depends on "Wipe" staying in
				// the list above.
				s.Entries.Find(e => e.Name == "Wipe").Loop = true;
			});
		}

		/// <summary>
		/// Every material here is a new instance on the Blank shader with the same brown tint
		/// (0.55, 0.4, 0.1). Only the name and alpha change, so "Stain" is that brown at alpha 0.
		/// </summary>
		static Material DiaperMaterial(string name, float alpha = 1f) {
			return new Material(Shader.Find("Blank")) { name = name, color = new Color(0.55f, 0.4f, 0.1f, alpha) };
		}

		// The box swings toward the finger and the tissue showing stretches; the child tissue is the pool's template.
		static void DiaperTissueBox(Transform parent, DiaperSceneController controller) {
			GameObject box = Build.Object("Tissue Box", parent, new Vector3(-3.5f, -2.6f, 0f));
			Transform rotation = Build.Object("Rotation", box.transform).transform;
			Build.Quad(Build.Object("Box", rotation), 1.2f, 0.8f);
			Transform bottom = Build.Object("Pull Bottom", rotation, new Vector3(0f, 0.4f, 0f)).transform;
			// Pull Tissue starts at the bottom point, 0.4 up from the box, and Pull Top sits 1.0
			// above it at 1.4. All three hang under Rotation, so they turn with the box.
			Transform pulled = Build.Object("Pull Tissue", rotation, new Vector3(0f, 0.4f, 0.01f)).transform;
			Build.Quad(Build.Object("Tissue Showing", pulled, new Vector3(0f, 0.2f, 0f)), 0.5f, 0.4f);
			Transform top = Build.Object("Pull Top", rotation, new Vector3(0f, 1.4f, 0f)).transform;
			Build.Add<TouchArea>(box);
			Build.Add<TouchAreaObserver>(box);
			Build.Add<TissueBox>(box, b => {
				b.SceneController = controller;
				b.RotationParent = rotation;
				b.PullBottom = bottom;
				b.PullTop = top;
				b.PullTissue = pulled;
			});

			// Parented to the box itself rather than to Rotation, so this tissue does not take
			// Rotation's turn.
			GameObject tissue = Build.Object("Tissue", box.transform, new Vector3(0f, 1f, 0f));
			Transform flat = Build.Quad(Build.Object("Tissue Mesh", tissue.transform), 0.5f, 0.6f).transform;
			GameObject mark = Build.Quad(Build.Object("Tissue Stain", flat, new Vector3(0f, 0f, -0.01f)), 0.4f, 0.4f);
			Transform crumple = Build.Quad(Build.Object("Crumple Mesh", tissue.transform), 0.4f, 0.4f).transform;
			// Zero scale hides the crumpled form, so only the flat tissue shows at first.
			crumple.localScale = Vector3.zero;
			GameObject crumpleMark = Build.Quad(Build.Object("Crumple Stain", crumple, new Vector3(0f, 0f, -0.01f)), 0.3f, 0.3f);
			// Both stain marks start at alpha 0.
			foreach (GameObject m in new[] { mark, crumpleMark }) m.GetComponent<MeshRenderer>().sharedMaterial = DiaperMaterial("Tissue Stain", 0f);
			// The rigidbody lets the tissue's trigger report overlaps. Being kinematic keeps
			// gravity and contacts from moving it.
			Build.Add<Rigidbody2D>(tissue, r => r.isKinematic = true);
			Build.Add<BoxCollider2D>(tissue, c => { c.size = new Vector2(0.5f, 0.6f); c.isTrigger = true; });
			// Added without the editor's Reset: on a Tissue that is the game's own pool reset, which needs the references.
			Tissue t = tissue.AddComponent<Tissue>();
			t.RegularMaterial = DiaperMaterial("Tissue");
			t.RegularMaterialCrumple = DiaperMaterial("Tissue Stain Crumple");
			t.MaskedMaterial = DiaperMaterial("Tissue Masked");
			t.MaskedMaterialCrumple = DiaperMaterial("Tissue Stain Crumple Masked");
			t.TissueMesh = flat;
			t.CrumpleMesh = crumple;
			t.TissueStain = mark.GetComponent<MeshRenderer>();
			t.CrumpleStain = crumpleMark.GetComponent<MeshRenderer>();
			// Unlike the dirty diaper, whose overlap point is a child 0.2 below it, the tissue
			// uses its own origin.
			t.TrashcanOverlap = tissue.transform;
		}

		// The bin: its box is what counts as over it; the lid hinges at its right end.
		static void DiaperTrashcan(Transform parent, DiaperSceneController controller) {
			GameObject can = Build.Object("Trashcan", parent, new Vector3(3.5f, -2.5f, -0.02f));
			Build.Quad(Build.Object("Can", can.transform), 1.2f, 1.4f);
			// The can quad is 1.2 by 1.4, so (0.6, 0.7) is its top-right corner. The lid pivots
			// there.
			Transform lid = Build.Object("Lid", can.transform, new Vector3(0.6f, 0.7f, -0.01f)).transform;
			// The -0.6 offset brings the 1.3-wide lid art back over the can, so it spans x -1.25
			// to 0.05 around the pivot.
			Build.Quad(Build.Object("Lid Art", lid, new Vector3(-0.6f, 0.05f, 0f)), 1.3f, 0.1f);
			// The box spans y -0.7 to 1.3. That covers the 1.4-high can plus 0.6 above its top,
			// where things are dropped.
			Build.Add<BoxCollider2D>(can, c => { c.size = new Vector2(1.2f, 2f); c.offset = new Vector2(0f, 0.3f); });
			Build.Add<TouchArea>(can);
			Build.Add<TouchAreaObserver>(can);
			Build.Add<Trashcan>(can, t => {
				t.SceneController = controller;
				t.Lid = lid;
				// LidHeight is the can's top (0.7) and ThrowHeight is 0.5 above it. The bounds at
				// ±0.55 sit just inside the can's 0.6 half-width.
				t.LidHeight = Build.Object("Lid Height", can.transform, new Vector3(0f, 0.7f, 0f)).transform;
				t.ThrowHeight = Build.Object("Throw Height", can.transform, new Vector3(0f, 1.2f, 0f)).transform;
				t.TrashedPosition = Build.Object("Trashed Position", can.transform, new Vector3(0f, 0.1f, 0f)).transform;
				t.LeftBound = Build.Object("Left Bound", can.transform, new Vector3(-0.55f, 1.2f, 0f)).transform;
				t.RightBound = Build.Object("Right Bound", can.transform, new Vector3(0.55f, 1.2f, 0f)).transform;
			});
		}
	}
}

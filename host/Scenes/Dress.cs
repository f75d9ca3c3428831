// Dress: hats and a bodysuit come out of their stashes; the child puts them on the baby (a hat on its head, the suit on
// its torso), takes them off or throws them away, and takes a photo of the dressed baby for the World's photo frame.
using Babies.Activity;
using Babies.Dress;
using Babies.Utils;
using BabyPuppet;
using SagoAudio;
using SagoTouch;
using TalveLio;
using UnityEngine;

namespace Host {
	public static partial class Scenes {
		static void Dress() {
			Services();
			GameObject root = Build.Object("Dress");
			Build.Camera(root.transform);
			System.Type face = typeof(DressFaceBehaviour);
			Choosers(root.transform, new Vector3(0f, -2.6f, 0f), ("OnGrabItem", face), ("OnAttachItem", face), ("OnRemoveItem", face),
				("OnDiscardItem", face), ("OnPoke", face), ("OnBored", face));
			foreach (ActivityBabyChooser chooser in root.GetComponentsInChildren<ActivityBabyChooser>()) DressSockets(chooser);
			Build.Add<DressBehaviourController>(root, b => { b.MinExpressionDuration = 0.5f; b.TimeUntilBored = 3f; b.PanicResponse = 0.1f; b.PanicFalloff = 0.3f; });
			DepthGroup dropped = Build.Add<DepthGroup>(Build.Object("Dropped Items", root.transform, new Vector3(0f, 0f, -2f)));
			DepthGroup grabbed = Build.Add<DepthGroup>(Build.Object("Grabbed Items", root.transform, new Vector3(0f, 0f, -3f)));
			Build.Add<DressSceneController>(root, c => { c.ActiveBabyForTesting = BabyName.Robin; c.DroppedItems = dropped; c.GrabbedItems = grabbed; });
			Build.Add<DressSoundController>(root);
			Build.Add<AudioSet>(root, s => {
				foreach (string name in new[] { "Take Photo", "Apply Item", "Grab Item", "Discard Item", "Item Reveal", "Photo Out" }) Build.Sound(s, name);
			});

			// Two hats in a stash at the top left; items wait a little smaller than they are worn.
			GameObject hats = Build.Object("Hats", root.transform, new Vector3(-3.6f, 2.2f, -1f));
			Build.Add<DressItemStash>(hats);
			foreach (string name in new[] { "Cap", "Bonnet" }) {
				GameObject hat = Build.Quad(Build.Object(name, hats.transform), 1.2f, 0.6f);
				hat.transform.localScale = 0.8f * Vector3.one;
				Build.Add<TouchArea>(hat, t => t.Priority = 20); // above the puppet's handles
				Build.Add<Hat>(hat, h => { h.SocketKeys = (int)DressItemSocketKey.Hat; h.ShouldHideHair = true; });
			}

			// A bodysuit on its hanger at the top right: the stencil (its shape and touch area), the pattern and a
			// collar prop with a mesh for each baby.
			GameObject hanger = Build.Object("Hanger", root.transform, new Vector3(3.6f, 3.4f, -1f));
			Transform anchor = Build.Object("Anchor", hanger.transform).transform;
			Build.Add<BodysuitHanger>(hanger, h => { h.Anchor = anchor; h.Gravity = 0.5f; h.SwingDamping = 0.05f; h.RockForce = 1f; });
			GameObject suits = Build.Object("Bodysuits", hanger.transform);
			Build.Add<DressItemStash>(suits);
			GameObject suit = Build.Object("Bodysuit", suits.transform, new Vector3(0f, -0.6f, 0f));
			suit.transform.localScale = 0.8f * Vector3.one;
			GameObject stencil = Build.Quad(Build.Object("Stencil", suit.transform), 1.2f, 1.2f);
			Build.Add<TouchArea>(stencil, t => t.Priority = 20);
			Build.Add<BodysuitStencil>(stencil);
			Build.Add<BodysuitPattern>(Build.Quad(Build.Object("Pattern", suit.transform), 1.2f, 1.2f));
			GameObject prop = Build.Quad(Build.Object("Collar", suit.transform), 0.6f, 0.2f);
			Build.Add<TouchArea>(prop, t => t.Priority = 20);
			Build.Add<BodysuitProp>(prop, p => Build.Set(p, ("Placement", BodysuitPropPlacement.InFront)));
			foreach (BabyName baby in System.Enum.GetValues(typeof(BabyName))) {
				Mesh mesh = Build.QuadMesh(0.6f, 0.2f);
				mesh.name = baby + " Collar";
				Build.Add<BabyNameMeshPair>(Build.Object(mesh.name, prop.transform), p => { p.BabyName = baby; p.Mesh = mesh; });
			}
			Build.Add<Bodysuit>(suit, b => b.SocketKeys = (int)DressItemSocketKey.Top);

			// The photo: its button (top right), the camera that takes it, the preview that rests off screen at the top
			// right and the flash over the whole view.
			GameObject photo = Build.Object("Photo", root.transform);
			GameObject button = Build.Quad(Build.Object("Photo Button", photo.transform, new Vector3(4.3f, -1.5f, -5f)), 1f, 1f);
			Build.Add<TouchArea>(button, t => t.Priority = 30);
			Build.Add<PhotoButton>(button);
			GameObject camera = Build.Object("Photo Camera", photo.transform, new Vector3(0f, 0f, -10f));
			Build.Add<Camera>(camera, c => { c.orthographicSize = 3.84f; c.enabled = false; });
			Build.Add<PhotoCamera>(camera);
			GameObject preview = Build.Object("Photo Preview", photo.transform, new Vector3(7f, 6f, -6f));
			Build.Add<TouchArea>(preview, t => t.Priority = 30);
			Build.Add<PhotoPreview>(preview, p => p.WipeDuration = 0.5f);
			Build.Add<PhotoPreviewImage>(Build.Quad(Build.Object("Photo Preview Image", preview.transform), 8.192f, 6.144f));
			GameObject flash = Build.Quad(Build.Object("Photo Flash", photo.transform, new Vector3(0f, 0f, -7f)), 10.24f, 7.68f);
			Build.Add<PhotoFlash>(flash, f => f.FadeDuration = 0.5f);
			Build.Add<PhotoController>(photo);
		}

		// A baby's sockets: the hat's on top of the head, on an overlay that follows the face, and the top's on the
		// torso; and hair for the babies who have it.
		static void DressSockets(ActivityBabyChooser chooser) {
			Face face = chooser.GetComponentInChildren<Face>();
			if (BabyPuppet.Puppet.PuppetHasFacePart(chooser.Name, FacePartKey.Hair)) {
				FacePartSocket socket = Build.Add<FacePartSocket>(Build.Object("HairSocket", face.transform.Find("Sockets"), new Vector3(0f, 0.45f, 0.4f)));
				GameObject hair = Build.Quad(Build.Object("Hair", face.transform.Find("Parts"), new Vector3(0f, 0.45f, -0.01f)), 0.8f, 0.25f);
				Build.Add<FacePart>(hair, p => { p.Key = FacePartKey.Hair; p.Socket = socket; });
			}
			GameObject overlay = Build.Object("Hat Overlay", chooser.transform, new Vector3(0f, 0f, -0.2f));
			Build.Add<FaceOverlay>(overlay, o => o.Face = face);
			GameObject hat = Build.Object("Hat Socket", overlay.transform, new Vector3(0f, 0.55f, 0f));
			Build.Add<DressItemFaceSocket>(hat, s => { s.Key = DressItemSocketKey.Hat; s.ItemContainer = hat.transform; s.SnapDistance = 1f; });
			Torso torso = chooser.GetComponentInChildren<Torso>();
			GameObject top = Build.Object("Top Socket", torso.transform, new Vector3(0f, 0.6f, -0.1f));
			Build.Add<DressItemSocket>(top, s => { s.Key = DressItemSocketKey.Top; s.ItemContainer = top.transform; s.SnapDistance = 1f; });
		}
	}
}

using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Babies.Activity;
using Babies.Dress;
using Babies.World;
using BabyPuppet;
using Host;
using UnityEngine;
using Xunit;

namespace Tests {
	// Dress, started directly, shows Robin, who has hair. The intro reveals a hat (Hats), then the bodysuit (on its Hanger).
	public class DressTests {
		static Puppet Robin { get { return Play.Get<Puppet>("Robin"); } }
		static string Face { get { return Robin.FaceBehaviour.name; } }
		static DressItemStash Hats { get { return Play.Get<DressItemStash>("Hats"); } }
		static Bodysuit Suit { get { return Play.Get<Bodysuit>("Bodysuit"); } }
		static DressItemSocket HatSocket { get { return Play.Get<DressItemSocket>("Hat Socket"); } }
		static DressItemSocket TopSocket { get { return Play.Get<DressItemSocket>("Top Socket"); } }
		static Renderer Hair { get { return Play.Get<Renderer>("Hair"); } }

		static string At(Component c) { return At(Script.ScreenPoint(c.gameObject)); }
		static string At(Vector2 p) { return p.x.ToString(CultureInfo.InvariantCulture) + " " + p.y.ToString(CultureInfo.InvariantCulture); }
		static string AtSocket(DressItemSocket s) { return At((Vector2)Camera.main.WorldToScreenPoint(s.Position)); }

		// The scene come in, its items liked well enough that the baby neither reaches for nor shies from them.
		static void Start() {
			Play.Run("Dress", "wait 1.5");
			Hats.LatestItem.Appeal = Suit.Appeal = MoodKey.Neutral;
		}

		// Picks the item up, brings it to the socket and holds it still there, then lets go.
		static List<(float Time, string Text)> PutOn(DressItem item, DressItemSocket socket) {
			return Play.Then("down " + At(item) + "\nmove " + AtSocket(socket) + "\nwait 0.6\nmove " + AtSocket(socket) + "\nwait 0.6\nup");
		}

		[Fact]
		public void TheSceneComesInWithAnItemFromEachStashAndTheBabyLooksAtEach() {
			var events = Play.Run("Dress", "wait 0.2");
			DressItem hat = Hats.LatestItem;
			Assert.NotNull(hat);
			Assert.True(hat.gameObject.activeInHierarchy);
			Assert.Same(hat.Transform, Robin.Target);
			events.AddRange(Play.Then("wait 0.4"));
			Assert.True(Suit.gameObject.activeInHierarchy);
			Assert.True(Suit.IsHanging);
			Assert.Same(Suit.Transform, Robin.Target);
			events.AddRange(Play.Then("wait 0.6"));
			Assert.Equal(new[] { 0.033f, 0.433f }, events.Where(e => e.Text == "sound Item Reveal").Select(e => e.Time));
			// Grown to their place in the stash, the baby cheers once and looks away.
			Assert.Equal(0.8f, hat.Scale, 2);
			Assert.Equal(0.8f, Suit.Scale, 2);
			Assert.Null(Robin.Target);
			Assert.Equal(MoodKey.High, Robin.Mood);
		}

		[Fact]
		public void AGrabbedItemGrowsFollowsTheFingerAndTheBabyReactsByItsAppeal() {
			Play.Run("Dress", "wait 1.5");
			DressItem hat = Hats.LatestItem;
			var events = Play.Then("down " + At(hat) + "\nwait 0.5\nmove 512 300\nwait 1");
			Assert.Contains(events, e => e.Text == "sound Grab Item");
			Assert.True(hat.IsGrabbed);
			Assert.Equal(1f, hat.Scale, 2);
			Assert.True(Vector2.Distance(new Vector2(0f, -0.84f), hat.Position) < 0.01f);
			Assert.Equal("Grabbed Items", hat.DepthGroup.name);
			Assert.Same(hat.Transform, Robin.Target);
			Assert.Equal(hat.Appeal, Robin.Mood);
			Assert.Equal(hat.Appeal >= MoodKey.High ? "Reach" : hat.Appeal <= MoodKey.Low ? "Avoid" : "Idle", Robin.BodyBehaviour.name);
			Assert.Equal("OnGrabItem", Face);
			Assert.True(Robin.PanicLevel > 0f);
		}

		[Fact]
		public void AnItemPutOnTheBabyStaysThereAndTheStashShowsItsNext() {
			Start();
			DressItem first = Hats.LatestItem;
			var events = PutOn(first, HatSocket);
			Assert.Contains(events, e => e.Text == "sound Apply Item");
			Assert.Same(first, HatSocket.Item);
			Assert.True(first.IsAttached);
			Assert.Same(HatSocket.transform, first.transform.parent);
			Assert.Equal("OnAttachItem", Face);
			Assert.False(Hair.enabled);
			// The stash shows its next hat, and the photo button comes up.
			DressItem second = Hats.LatestItem;
			Assert.NotSame(first, second);
			Assert.True(second.gameObject.activeInHierarchy);
			Play.Then("wait 0.5");
			Assert.Equal(1f, Play.Get<Transform>("Photo Button").localScale.x, 1);
			// A second hat takes the first one's place; the first goes back to its stash.
			second.Appeal = MoodKey.Neutral;
			PutOn(second, HatSocket);
			Assert.Same(second, HatSocket.Item);
			Assert.False(first.IsAttached);
			// There it is the stash's only hat, so it comes out again at once.
			Assert.Same(first, Hats.LatestItem);
			Assert.Equal(Hats.transform.position, first.transform.position);
			// The bodysuit takes the torso's shape and Robin's collar.
			PutOn(Suit, TopSocket);
			Assert.Same(Suit, TopSocket.Item);
			Mesh torso = Robin.Torso.GetComponentInChildren<MeshFilter>().sharedMesh;
			Assert.Same(torso, Play.Get<MeshFilter>("Stencil").sharedMesh);
			Assert.Equal("Robin Collar", Play.Get<MeshFilter>("Collar").sharedMesh.name);
		}

		[Fact]
		public void AnItemTakenOffTheBabyIsItsTargetAgain() {
			Start();
			DressItem hat = Hats.LatestItem;
			PutOn(hat, HatSocket);
			Play.Then("wait 0.5\ndown " + At(hat) + "\nwait 0.1");
			Assert.Equal("OnRemoveItem", Face);
			Assert.Same(hat.Transform, Robin.Target);
			Assert.False(hat.IsAttached);
			Assert.Null(HatSocket.Item);
			Assert.True(Hair.enabled);
		}

		[Fact]
		public void AThrownItemFallsAndOutOfViewGoesBackToItsStash() {
			Start();
			DressItem hat = Hats.LatestItem;
			var events = Play.Then("down " + At(hat) + "\nwait 0.6\nmove 200 500\nup");
			Assert.Contains(events, e => e.Text == "sound Discard Item");
			Assert.Equal("Dropped Items", hat.DepthGroup.name);
			Assert.True(hat.Velocity.y < 0f);
			Play.Then("wait 1.5");
			Assert.Same(Hats.transform, hat.transform.parent);
			Assert.Null(Robin.Target);
			Assert.Equal("OnDiscardItem", Face);
			Assert.Equal(MoodKey.Neutral, Robin.Mood);
			// It was the stash's latest: the stash shows its next one.
			Assert.NotSame(hat, Hats.LatestItem);
			Assert.True(Hats.LatestItem.gameObject.activeInHierarchy);
		}

		[Fact]
		public void APhotoIsPreviewedAndSavedForTheWorldsPhotoFrame() {
			Start();
			PutOn(Suit, TopSocket);
			var events = Play.Then("wait 0.6\ntap \"Photo Button\"");
			Assert.Contains(events, e => e.Text == "sound Take Photo");
			Assert.True(Play.Get<PhotoFlash>("Photo Flash").gameObject.activeSelf);
			Transform preview = Play.Get<Transform>("Photo Preview");
			Assert.True(preview.gameObject.activeSelf);
			Assert.Equal(Vector2.zero, (Vector2)preview.position);
			Texture shown = Play.Get<Renderer>("Photo Preview Image").material.mainTexture;
			Assert.Equal(768, shown.height);
			Texture saved = BabyPhoto.GetPhoto(BabyName.Robin);
			Assert.Equal(308, saved.height);
			Assert.True(Robin.FaceAnimator.AudioAnimator.IsMuted);
			// A tap sends the preview back; a second photo replaces the first, which goes.
			Play.Then("wait 0.6");
			float tapped = Time.time + Player.FrameStep;
			events = Play.Then("tap \"Photo Preview\"\nwait 0.6");
			Assert.Equal(tapped + 0.25f, events.At("sound Photo Out"), 2);
			Assert.False(preview.gameObject.activeSelf);
			Assert.Equal(new Vector2(7f, 6f), (Vector2)preview.position);
			Assert.False(Robin.FaceAnimator.AudioAnimator.IsMuted);
			Assert.False(Play.Get<PhotoFlash>("Photo Flash").gameObject.activeSelf);
			Play.Then("tap \"Photo Button\"\nwait 0.1");
			Assert.True(saved == null);
			saved = BabyPhoto.GetPhoto(BabyName.Robin);
			Assert.True(saved != null);
			// A photo taken while the last preview is swept away stays in view until it is tapped in its turn.
			Play.Then("tap \"Photo Preview\"\nwait 0.1\ntap \"Photo Button\"\nwait 0.6");
			Assert.Equal(Vector2.zero, (Vector2)preview.position);
			saved = BabyPhoto.GetPhoto(BabyName.Robin);
			// Back in the World, the frame shows the baby's photo.
			events = Play.Then("tap \"Photo Preview\"\nwait 0.6\ntap Continue\nwait 0.3\ntap Confirm\nwait 1.5");
			Assert.Contains(events, e => e.Text == "sound Photo Out");
			Assert.Contains(events, e => e.Text == "scene World");
			Assert.True(Play.Get<Transform>("Robin Photo").gameObject.activeSelf);
			Assert.Same(saved, Play.Get<Renderer>("Robin Photo").material.mainTexture);
		}

		[Fact]
		public void APokedBabyReactsAndLeftAloneGetsBored() {
			Play.Run("Dress", "wait 1.5\ntap ArmLeft");
			Assert.Equal("OnPoke", Face);
			// With nothing in view it picks a loose item to look at.
			Play.Then("wait 3.6");
			Assert.Equal("OnBored", Face);
			Assert.NotNull(Robin.Target);
		}

		[Fact]
		public void ASocketTakesOnlyItsKindOfItemAndOnlyWhenItIsSlow() {
			Start();
			DressItem hat = Hats.LatestItem;
			var events = PutOn(hat, TopSocket);
			Assert.Contains(events, e => e.Text == "sound Discard Item");
			Assert.Null(TopSocket.Item);
			// Flung past the head, it is not caught.
			Play.Then("wait 2");
			hat = Hats.LatestItem;
			hat.Appeal = MoodKey.Neutral;
			events = Play.Then("down " + At(hat) + "\nmove " + AtSocket(HatSocket) + "\nup");
			Assert.Contains(events, e => e.Text == "sound Discard Item");
			Assert.Null(HatSocket.Item);
		}
	}
}

// The baby puppet as its prefab would hold it, shared by every scene: the hierarchy the puppet's lookups
// expect, blank art, the numbers a scene file would set, the body behaviours and the scene's face
// behaviours, each with an expression per mood (short In/Loop/Out flip-books on every face part).
using System;
using System.Collections.Generic;
using BabyPuppet;
using MelvoRo;
using SagoAudio;
using UnityEngine;

namespace Host {
	public static partial class Scenes {
		/// <summary>A baby puppet named after the baby, under parent. faces: the face behaviours by object name and
		/// FaceBehaviour type, the first the default; none gives one "Idle" that follows the target. Its expressions
		/// are named "&lt;Baby&gt;&lt;Mood&gt; &lt;Behaviour&gt;"; every mood but Neutral has a voice, "&lt;Baby&gt; &lt;Mood&gt; Voice".</summary>
		public static Puppet Puppet(Transform parent, BabyName baby, Vector3 position, params (string Name, Type Type)[] faces) {
			if (faces.Length == 0) faces = new[] { ("Idle", typeof(FollowFaceBehaviour)) };
			GameObject root = Build.Object(baby.ToString(), parent, position);
			Puppet puppet = Build.Add<Puppet>(root, p => { p.TargetDistanceLimit = PuppetRig.TargetDistanceLimit; p.Mood = MoodKey.Neutral; });
			Build.Add<PullController>(root, c => {
				c.Strength = PuppetRig.Strength;
				c.DistanceLimit = PuppetRig.DistanceLimit;
				c.TouchPriority = PuppetRig.TouchPriority;
				c.SwallowTouches = true;
			});
			Build.Add<LookController>(root, c => { c.LookPlaneDistance = PuppetRig.LookPlaneDistance; c.LookResponse = PuppetRig.LookResponse; });
			Build.Add<PullTorsoController>(root);
			Build.Add<PullBodyPartController>(root);
			Build.Add<BodyAnimator>(root);

			// Limbs and head are the torso's siblings, held at its sockets.
			Transform body = Build.Object("Body", root.transform).transform;
			Torso torso = PuppetRig.Part<Torso>(body, BodyPartKey.Torso, null, PuppetRig.Torso);
			Build.Add<TorsoAnimator>(torso.gameObject);
			torso.RadialRange = PuppetRig.RadialRange;
			torso.RadialMass = PuppetRig.RadialMass;
			torso.RadialStiffness = PuppetRig.RadialStiffness;
			torso.RadialDamping = PuppetRig.RadialDamping;
			Head head = PuppetRig.Part<Head>(body, BodyPartKey.Head, PuppetRig.Socket(torso, "NeckSocket", PuppetRig.Neck), PuppetRig.Head);
			Vector2 shoulder = PuppetRig.Shoulder, hip = PuppetRig.Hip, arm = PuppetRig.Arm.End;
			PuppetRig.Part<Arm>(body, BodyPartKey.ArmLeft, PuppetRig.Socket(torso, "ShoulderLeftSocket", new Vector2(-shoulder.x, shoulder.y)), PuppetRig.Arm with { End = new Vector2(-arm.x, arm.y) });
			PuppetRig.Part<Arm>(body, BodyPartKey.ArmRight, PuppetRig.Socket(torso, "ShoulderRightSocket", shoulder), PuppetRig.Arm);
			PuppetRig.Part<Leg>(body, BodyPartKey.LegLeft, PuppetRig.Socket(torso, "HipLeftSocket", new Vector2(-hip.x, hip.y)), PuppetRig.Leg);
			PuppetRig.Part<Leg>(body, BodyPartKey.LegRight, PuppetRig.Socket(torso, "HipRightSocket", hip), PuppetRig.Leg);

			// The face is on the head; its socket container is authored looking at the camera (-z), so the front
			// hemisphere (socket z > 0) faces the viewer and socket x is mirrored.
			GameObject face = Build.Object("Face", head.transform, new Vector3(0f, PuppetRig.Head.End.y / 2f, -0.05f));
			Build.Add<Face>(face);
			Build.Add<FaceAnimator>(face);
			Build.Add<FaceAudioAnimator>(face);
			Transform sockets = Build.Object("Sockets", face.transform).transform;
			sockets.localRotation = Quaternion.Euler(0f, 180f, 0f);
			Transform parts = Build.Object("Parts", face.transform).transform;
			foreach (var (key, at, size) in PuppetRig.FaceParts) {
				float z = Mathf.Sqrt(PuppetRig.FaceRadius * PuppetRig.FaceRadius - at.sqrMagnitude);
				FacePartSocket socket = Build.Add<FacePartSocket>(Build.Object(key + "Socket", sockets, new Vector3(-at.x, at.y, z)));
				GameObject part = Build.Animator(parts, key.ToString(), size.x, size.y, 1, PuppetRig.Fps, false, false).gameObject;
				part.transform.localPosition = new Vector3(at.x, at.y, -0.01f);
				Build.Add<FacePart>(part, p => { p.Key = key; p.Socket = socket; });
				Build.Add<FacePartAnimator>(part);
			}

			Transform bodyBehaviours = Build.Object("BodyBehaviours", root.transform).transform;
			Build.Add<BodyBehaviourController>(bodyBehaviours.gameObject);
			Build.Add<IdleBodyBehaviour>(Build.Object("Idle", bodyBehaviours), b => { b.BobAmplitude = PuppetRig.BobAmplitude; b.BobFrequency = PuppetRig.BobFrequency; });
			Build.Add<ReachBodyBehaviour>(Build.Object("Reach", bodyBehaviours));
			Build.Add<AvoidBodyBehaviour>(Build.Object("Avoid", bodyBehaviours));

			Transform faceBehaviours = Build.Object("FaceBehaviours", root.transform).transform;
			Build.Add<FaceBehaviourController>(faceBehaviours.gameObject);
			foreach (var (name, type) in faces) {
				var behaviour = (FaceBehaviour)Build.Object(name, faceBehaviours).AddComponent(type);
				Player.SendMessage(behaviour, "Reset");
				behaviour.MoodMode = MoodChangeMode.Relative;
				behaviour.MoodChangeProbability = 0f;
				behaviour.IsMoody = true;
				foreach (MoodKey mood in Enum.GetValues(typeof(MoodKey))) behaviour.SetExpression(mood, PuppetRig.Expression(baby, mood, name));
			}
			return puppet;
		}

		// The rig's numbers in world units (100 px each under Build.Camera) and the pieces it is made of. Body parts
		// are authored at 0° (the body animator resets their rest to 0°). Springs act per frame: stiffness pulls
		// toward rest, damping takes that share of the velocity.
		static class PuppetRig {
			public const float TargetDistanceLimit = 3f; // how far from the neck the baby looks and reaches
			public const float LookPlaneDistance = 3f, LookResponse = 0.2f; // the face turns a fifth of the way each frame
			public const float Strength = 0.2f, DistanceLimit = 0.5f; // the pull of a finger or behaviour; a finger pulls at most this far
			public const int TouchPriority = 10; // above the scene controllers' catch-all touch observers
			public const float BobAmplitude = 0.05f, BobFrequency = 0.5f;
			// The torso's sockets, right side (the left is mirrored); the torso's origin is the hip pivot, its end point the neck.
			public static readonly Vector2 Neck = new Vector2(0f, 1.2f), Shoulder = new Vector2(0.5f, 1f), Hip = new Vector2(0.35f, 0.1f);
			public static readonly Limb Torso = new(Neck, 1.2f, 30f, 1f, 0.1f, 0.55f), Head = new(new Vector2(0f, 1.4f), 1.4f, 20f, 1f, 0.1f, 0.6f),
				Arm = new(new Vector2(0.7f, -0.2f), 0.3f, 60f, 0.5f, 0.2f, 0.3f), Leg = new(new Vector2(0f, -0.5f), 0.3f, 30f, 0.5f, 0.2f, 0f);
			public const float Damping = 0.15f;
			public const float RadialRange = 0.1f, RadialMass = 2f, RadialStiffness = 0.3f, RadialDamping = 0.2f; // the torso's squash and stretch
			public const float FaceRadius = 0.6f; // the sphere the face sockets sit on
			// Each face part: where it sits on the face, seen from the front, and its size.
			public static readonly (FacePartKey Key, Vector2 At, Vector2 Size)[] FaceParts = {
				(FacePartKey.EyeLeft, new Vector2(-0.25f, 0.15f), new Vector2(0.2f, 0.2f)),
				(FacePartKey.EyeRight, new Vector2(0.25f, 0.15f), new Vector2(0.2f, 0.2f)),
				(FacePartKey.Nose, new Vector2(0f, -0.05f), new Vector2(0.15f, 0.12f)),
				(FacePartKey.Mouth, new Vector2(0f, -0.3f), new Vector2(0.35f, 0.15f)),
			};
			public const int Frames = 3, Fps = 12; // each In, Loop and Out flip-book

			// A body part from its pivot: end point, art thickness, angular range (°), mass, stiffness, handle radius (0: none).
			public readonly record struct Limb(Vector2 End, float Thickness, float Range, float Mass, float Stiffness, float Handle);

			// A body part named by its key, with blank art from its pivot to its end point and a handle on the art.
			public static T Part<T>(Transform body, BodyPartKey key, BodyPartSocket socket, Limb limb) where T : BodyPart {
				GameObject go = Build.Object(key.ToString(), body, socket ? socket.transform.localPosition : Vector3.zero); // the torso is at the body's origin
				Build.Quad(Build.Object("Art", go.transform, limb.End / 2f), Mathf.Max(Mathf.Abs(limb.End.x), limb.Thickness), Mathf.Max(Mathf.Abs(limb.End.y), limb.Thickness));
				T part = Build.Add<T>(go, p => {
					p.Key = key;
					p.Socket = socket;
					p.LocalEndPoint = limb.End;
					p.AngularRange = limb.Range;
					p.AngularMass = limb.Mass;
					p.AngularStiffness = limb.Stiffness;
					p.AngularDamping = Damping;
				});
				if (!(part is BabyPuppet.Torso)) Build.Add<BodyPartAnimator>(go);
				if (limb.Handle > 0f) Build.Add<BodyPartHandle>(go, h => { h.LocalPosition = limb.End / 2f; h.Radius = limb.Handle; });
				return part;
			}

			public static BodyPartSocket Socket(BabyPuppet.Torso torso, string name, Vector2 at) {
				return Build.Add<BodyPartSocket>(Build.Object(name, torso.transform, at));
			}

			// A flip-book per face part and phase, and a voice for every mood but Neutral.
			public static FaceExpression Expression(BabyName baby, MoodKey mood, string behaviour) {
				var expression = ScriptableObject.CreateInstance<FaceExpression>();
				expression.name = baby + mood.ToString() + " " + behaviour;
				expression.BabyName = baby;
				expression.IsLoop = true;
				expression.MotionMarkerKey = FacePartKey.Nose;
				expression.FacePartAnimations = new List<FacePartAnimation>();
				foreach (FacePartKey key in Enum.GetValues(typeof(FacePartKey))) {
					var animation = new FacePartAnimation();
					if (Array.Exists(FaceParts, p => p.Key == key))
						foreach (FacePartAnimationKey phase in Enum.GetValues(typeof(FacePartAnimationKey)))
							animation.SetMeshAnimation(phase, FlipBook(expression.name + " " + key + " " + phase));
					expression.FacePartAnimations.Add(animation);
				}
				expression.AudioAnimations = new List<AudioAnimation>();
				if (mood != MoodKey.Neutral) {
					var voice = ScriptableObject.CreateInstance<AudioAnimation>();
					voice.name = baby + " " + mood + " Voice";
					voice.FramesPerSecond = Fps;
					voice.Frames.Add(new AudioAnimation.Frame { Elements = new[] { new AudioAnimationElement { AudioClip = Build.Clip(voice.name) } } });
					expression.AudioAnimations.Add(voice);
				}
				return expression;
			}

			static MeshAnimation FlipBook(string name) {
				var animation = ScriptableObject.CreateInstance<MeshAnimation>();
				animation.name = name;
				animation.FramesPerSecond = Fps;
				animation.Frames = new MeshAnimationFrame[Frames];
				for (int i = 0; i < Frames; i++) animation.Frames[i] = new MeshAnimationFrame();
				return animation;
			}
		}
	}
}

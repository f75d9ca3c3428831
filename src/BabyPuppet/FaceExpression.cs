/*
 * Stores one expression's settings: per-part animations indexed by FacePartKey value, a pool of
 * audio animations, and the PlayDirectly, IsLoop and SkipOut flags the face animator reads when
 * switching expressions. OnApply records the time, so TimeSinceEnabled measures from the latest
 * application.
 */
using UnityEngine;

using System.Collections.Generic;


namespace BabyPuppet
{
	public class FaceExpression : ScriptableObject
	{
		#region Settings

		[Header("Settings")]

		[SerializeField] public BabyName BabyName;
		[SerializeField] public FacePartKey MotionMarkerKey;

		[SerializeField] public bool PlayDirectly;
		[SerializeField] public bool IsLoop;
		[SerializeField] public bool SkipOut;

		[SerializeField, Range(0.0f, 1.0f)] public float ClampRotation;

		[HideInInspector, SerializeField] public List<FacePartAnimation> FacePartAnimations;

		[HideInInspector, SerializeField] public List<SagoAudio.AudioAnimation> AudioAnimations;

		#endregion


		#region Properties

		public float TimeSinceEnabled
		{
			get
			{
				return Time.time - TimeEnabled;
			}
		}

		protected float TimeEnabled { get; set; }

		#endregion


		#region Querying Methods

		public SagoAudio.AudioAnimation GetAudioAnimation()
		{
			// Picks uniformly at random. An empty list gives null, which leaves the audio animator
			// not playing.
			return (AudioAnimations.Count > 0) ? AudioAnimations[Random.Range(0, AudioAnimations.Count)] : null;
		}

		public FacePartAnimation GetFacePartAnimation(FacePartKey key)
		{
			// Indexing by the enum's integer value needs the list padded to one slot per key, as
			// OnCreate does.
			return FacePartAnimations[(int)key];
		}

		public void SetFacePartAnimation(FacePartKey key, FacePartAnimation value)
		{
			FacePartAnimations[(int)key] = value;
		}

		public void OnApply()
		{
			TimeEnabled = Time.time;
		}

		public void OnCreate()
		{
			MotionMarkerKey = FacePartKey.Nose;

			while (FacePartAnimations.Count < System.Enum.GetNames(typeof(FacePartKey)).Length)
			{
				FacePartAnimations.Add(null);
			}
		}

		#endregion
	}
}

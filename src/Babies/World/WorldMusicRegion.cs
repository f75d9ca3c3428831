/*
 * Defines a horizontal span between two edge transforms that tells WorldMusic which tracks to play
 * or attenuate while the camera is near it. It registers with the shared WorldMusic while enabled,
 * but only when both edges are assigned.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Babies.World
{
	public class WorldMusicRegion : MonoBehaviour
	{
		[SerializeField]
		protected Transform m_LeftEdge;

		[SerializeField]
		protected Transform m_RightEdge;

		[SerializeField]
		protected float m_FadeDistance;

		[SerializeField]
		protected List<WorldMusic.MusicTrackSetting> m_MusicSettings;


		public virtual float FadeDistance { get { return m_FadeDistance; } }
		public virtual bool IsValid { get { return LeftEdge && RightEdge; } }
		public virtual Transform LeftEdge { get { return m_LeftEdge; } }
		public virtual Transform RightEdge { get { return m_RightEdge; } }
		public virtual List<WorldMusic.MusicTrackSetting> MusicSettings { get { return m_MusicSettings; } }


		public virtual void Reset()
		{
			// Reset is the editor callback for new or reset components and gives them a fade
			// distance of 6.
			m_FadeDistance = 6f;
		}

		protected virtual void OnEnable()
		{
			if (WorldMusic.Current && IsValid)
			{
				WorldMusic.Current.Add(this);
			}
		}

		protected virtual void OnDisable()
		{
			if (WorldMusic.Current)
			{
				WorldMusic.Current.Remove(this);
			}
		}
	}
}

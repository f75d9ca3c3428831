/*
 * Drives a PoseAdapter from DanceMove children. SetMove picks a move by GameObject name, and each
 * Step advances it one pose, restarting it when complete, and raises intensity by 0.08 up to 1.
 * After Reset sets 0.8, three steps give 0.88, 0.96, then 1.0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Babies.Dance;
using BabyPuppet;

namespace Babies.Birthday {
	public class OpenGiftAnimator : MonoBehaviour {
		private List<DanceMove> m_Moves;
		private PoseAdapter m_PoseAdapter;
		private Puppet m_Puppet;
		private Transform m_Transform;
		
		public DanceMove CurrentMove {
			get {
				if (!HasMoves) {
					return null;
				}
				else {
					return Moves[CurrentIndex];
				}
			}
		}
		
		public Pose CurrentPose {
			get {
				// Relies on Unity's object truth test, so a destroyed move reads as no pose.
				return CurrentMove ? CurrentMove.CurrentPose : null;
			}
		}
		
		private int CurrentIndex {
			get; set;
		}
		
		private bool HasMoves {
			get {
				return Moves.Count > 0;
			}
		}
		
		public Transform Transform {
			get {
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}
		
		private List<DanceMove> Moves {
			get {
				m_Moves = m_Moves ?? new List<DanceMove>(GetComponentsInChildren<DanceMove>());
				return m_Moves;
			}
		}
		
		private PoseAdapter PoseAdapter {
			get {
				m_PoseAdapter = m_PoseAdapter ?? GetComponent<PoseAdapter>();
				return m_PoseAdapter;
			}
		}
		
		private Puppet Puppet {
			get {
				m_Puppet = m_Puppet ?? Transform.root.GetComponentInChildren<Puppet>();
				return m_Puppet;
			}
		}
		
		private void Start() {
			Reset();
		}
		
		/// <summary>
		/// An unknown name falls back to the first move and logs it.
		/// </summary>
		public void SetMove(string moveName) {
			bool foundMove = false;
			for (int i = 0; i < Moves.Count; i++) {
				if (Moves[i].gameObject.name == moveName) {
					CurrentIndex = i;
					foundMove = true;
					break;
				}
			}
			
			if (!foundMove) {
				CurrentIndex = 0;
				Debug.Log("Couldn't find DanceMove of name " + moveName);
			}
			
			// Start from the beginning
			CurrentMove.ResetIndex();
		}
		
		public void Reset() {
			const float beginIntensity = 0.8f;
			PoseAdapter.Intensity = beginIntensity;
			PoseAdapter.Clear();
		}
		
		public void Step() {
			if (!HasMoves) {
				return;
			}
			
			if (CurrentMove.IsComplete) {
				// Restarting before stepping makes a finished move loop.
				CurrentMove.ResetIndex();
			}
			
			CurrentMove.Step();
			PoseAdapter.TargetPose = CurrentMove.CurrentPose;
			PoseAdapter.Intensity = NextIntensity;
		}
		
		private float NextIntensity {
			get {
				return Mathf.Clamp01(PoseAdapter.Intensity + IntensityStep);
			}
		}
		
		private float IntensityStep {
			get {
				return 0.08f;
			}
		}
		
		private int RandomIndex {
			get {
				return UnityEngine.Random.Range(0, Moves.Count);
			}
		}
		
		private int NextIndex {
			get {
				// Wraps around: with three moves, index 2 goes to 0.
				return (CurrentIndex + 1) % Moves.Count;
			}
		}
	}
}

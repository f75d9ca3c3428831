/*
 * Switches a face between expressions across all child face-part animators. Setting Expression
 * first plays or skips every part's out animation. Each part then reports back through the
 * observer callbacks, and the new expression's per-part animations are assigned once the last part
 * has finished its out phase. When no part is still playing in, observers such as the audio
 * animator, which is registered in Start, are told. ApplyUpdate ticks every part animator each
 * frame, then the audio animator.
 */
using UnityEngine;

using System.Collections.Generic;


namespace BabyPuppet
{
	public class FaceAnimator : BaseController, IFacePartAnimatorObserver
	{
		#region Properties

		public FaceAudioAnimator AudioAnimator
		{
			get 
			{
				if (!m_AudioAnimator)
				{
					m_AudioAnimator = GetComponent<FaceAudioAnimator>();
				}
				return m_AudioAnimator;
			}
		}

		public FaceExpression Expression
		{
			get
			{
				return m_Expression;
			}
			set
			{
				SetExpression(value);
			}
		}

		public bool IsPlaying
		{
			get
			{
				foreach (FacePartAnimator a in Animators)
				{
					if (a.IsPlaying)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsPlayingIn
		{
			get
			{
				foreach (FacePartAnimator a in Animators)
				{
					if (a.State == FacePartAnimatorState.PlayingIn)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsPlayingOut
		{
			get
			{
				foreach (FacePartAnimator a in Animators)
				{
					if (a.State == FacePartAnimatorState.PlayingOut)
					{
						return true;
					}
				}
				return false;
			}
		}

		#endregion


		#region Behaviour Methods

		public override void ApplyUpdate()
		{
			foreach (FacePartAnimator a in Animators)
			{
				a.ApplyUpdate();
			}
			AudioAnimator.ApplyUpdate();
		}

		#endregion


		#region Querying Methods

		public Vector2 GetSocketDisplacement(FacePartKey key)
		{
			Vector2 displacement = Vector2.zero;
			if (AnimatorsByFacePartKey.ContainsKey(key))
			{
				FacePartAnimator o = AnimatorsByFacePartKey[key];
				displacement = o.SocketDisplacement;
			}
			return displacement;
		}

		#endregion


		#region Observer Methods

		public void AddObserver(IFaceAnimatorObserver observer)
		{
			if (!Observers.Contains(observer))
			{
				Observers.Add(observer);
			}
		}

		public void RemoveObserver(IFaceAnimatorObserver observer)
		{
			Observers.Remove(observer);
		}

		#endregion


		#region Collections

		List<FacePartAnimator> Animators
		{
			get
			{
				if (m_Animators == null)
				{
					// Built once. Each animator's Observer is set here, so callbacks only arrive
					// after Animators has been accessed.
					m_Animators = new List<FacePartAnimator>(GetComponentsInChildren<FacePartAnimator>());
					foreach (FacePartAnimator a in m_Animators)
					{
						a.Observer = this;
					}
				}
				return m_Animators;
			}
		}

		Dictionary<FacePartKey, FacePartAnimator> AnimatorsByFacePartKey
		{
			get
			{
				if (m_AnimatorsByFacePartKey == null)
				{
					m_AnimatorsByFacePartKey = new Dictionary<FacePartKey, FacePartAnimator>();
					foreach (FacePartAnimator a in Animators)
					{
						// Add throws on duplicate keys, so each part animator needs its own key.
						m_AnimatorsByFacePartKey.Add(a.Key, a);
					}
				}
				return m_AnimatorsByFacePartKey;
			}
		}

		#endregion


		#region Private Properties

		bool IsLocked { get; set; }

		List<IFaceAnimatorObserver> Observers
		{
			get
			{
				if (m_Observers == null)
				{
					m_Observers = new List<IFaceAnimatorObserver>();
				}
				return m_Observers;
			}
		}

		#endregion


		#region Behaviour Methods

		FaceAudioAnimator m_AudioAnimator;

		List<FacePartAnimator> m_Animators;

		Dictionary<FacePartKey, FacePartAnimator> m_AnimatorsByFacePartKey;

		FaceExpression m_Expression;

		List<IFaceAnimatorObserver> m_Observers;

		void Start()
		{
			AddObserver(AudioAnimator);
		}

		#endregion


		#region IFacePartAnimatorObserver Implementation

		public void OnFacePartAnimatorDidFinishOut(FacePartAnimator animator)
		{
			// Skips the apply if there is no expression, if SetExpression is still looping over
			// earlier animators, or if any part is still playing out.
			if (Expression && !IsLocked && !IsPlayingOut)
			{
				ApplyExpression(Expression);
			}
		}

		public void OnFacePartAnimatorDidFinishIn(FacePartAnimator animator)
		{
			if (Expression.IsLoop)
			{
				animator.PlayLoopAnimation();
			}

			// Observers hear DidFinishIn only when this was the last part still playing in.
			if (!IsPlayingIn)
			{
				NotifyDidFinishIn(Expression);
			}
		}

		#endregion


		#region Private Methods

		void SetExpression(FaceExpression value)
		{
			if (!value) return;
			if (m_Expression == value) return;

			// Out animations are skipped if there is no previous expression, if the old one asks
			// to skip its out, or if the new one plays directly. Observers are told of an out
			// phase only when one actually plays.
			bool skipOut = !Expression || Expression.SkipOut || value.PlayDirectly;

			if (!skipOut)
			{
				NotifyWillPlayOut(Expression);
			}

			m_Expression = value;

			foreach (FacePartAnimator a in Animators)
			{
				// IsLocked is true while the earlier animators are told to play or skip out, so a
				// finish callback raised inside this loop cannot apply the expression early. It is
				// false for the last animator, whose callback may apply it.
				IsLocked = a != LastAnimator;

				if (skipOut)
				{
					a.SkipOutAnimation();
				}
				else
				{
					a.PlayOutAnimation();
				}
			}
		}

		void ApplyExpression(FaceExpression expression)
		{
			NotifyWillPlayIn(expression);

			foreach (FacePartAnimator a in Animators)
			{
				a.FacePartAnimation = expression.GetFacePartAnimation(a.Key);
			}

			expression.OnApply();
		}

		void NotifyWillPlayOut(FaceExpression expression)
		{
			// Loops over a copy, so an observer can add or remove observers during notification.
			IFaceAnimatorObserver[] observers = Observers.ToArray();
			foreach (IFaceAnimatorObserver o in observers)
			{
				o.OnFaceExpressionWillPlayOut(expression);
			}
		}

		void NotifyWillPlayIn(FaceExpression expression)
		{
			IFaceAnimatorObserver[] observers = Observers.ToArray();
			foreach (IFaceAnimatorObserver o in observers)
			{
				o.OnFaceExpressionWillPlayIn(expression);
			}
		}

		void NotifyDidFinishIn(FaceExpression expression)
		{
			IFaceAnimatorObserver[] observers = Observers.ToArray();
			foreach (IFaceAnimatorObserver o in observers)
			{
				o.OnFaceExpressionDidFinishIn(expression);
			}
		}

		FacePartAnimator LastAnimator
		{
			get
			{
				return Animators[Animators.Count - 1];
			}
		}

		#endregion
	}
}

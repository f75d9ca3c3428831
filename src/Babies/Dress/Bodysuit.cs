/*
 * A dress item whose pattern and stencil share a stencil reference number that no other revealed
 * bodysuit in the scene holds. Reveal takes the smallest free power of two from a static set,
 * stash releases it, and OnSceneEnable empties the set. It also passes reveal, attach, stash and
 * grab on to its optional prop and its stencil. While it hangs, the hanger realigns it every
 * frame.
 */
using UnityEngine;
using System.Collections.Generic;

using SagoTouch;

namespace Babies.Dress
{
	public class Bodysuit : DressItem
	{
		private static HashSet<int> s_StencilRefValues;

		BodysuitProp m_Prop;

		BodysuitPattern m_Pattern;

		BodysuitStencil m_Stencil;

		/// <summary>
		/// This hides the base class's static of the same name. It clears the shared set so a new
		/// scene starts with every value free.
		/// </summary>
		public new static void OnSceneEnable()
		{
			s_StencilRefValues = null;
		}

		static HashSet<int> StencilRefValues
		{
			get
			{

				if (s_StencilRefValues == null)
				{
					s_StencilRefValues = new HashSet<int>();

				}

				return s_StencilRefValues;

			}
		}

		BodysuitHanger Hanger { get; set; }

		public bool IsHanging
		{
			get
			{
				// Uses Unity's object-to-bool conversion, so this is true while the hanger is set
				// and not destroyed.
				return !!Hanger;
			}
		}

		BodysuitProp Prop
		{
			get
			{
				m_Prop = m_Prop ?? GetComponentInChildren<BodysuitProp>();
				return m_Prop;
			}
		}

		BodysuitPattern Pattern
		{
			get
			{
				m_Pattern = m_Pattern ?? GetComponentInChildren<BodysuitPattern>();
				return m_Pattern;
			}
		}

		BodysuitStencil Stencil
		{
			get
			{
				m_Stencil = m_Stencil ?? GetComponentInChildren<BodysuitStencil>();
				return m_Stencil;
			}
		}

		int StencilRef
		{
			get
			{
				return Pattern.MeshRenderer.material.GetInt("_Ref");
			}
			set
			{
				Pattern.MeshRenderer.material.SetInt("_Ref", value);
				Stencil.MeshRenderer.material.SetInt("_Ref", value);
			}
		}

		public Vector2 TopPoint
		{
			get
			{
				// The top middle of the stencil mesh's bounds, in world space, which the hanger
				// aligns to its anchor.
				Bounds bounds = Stencil.MeshFilter.sharedMesh.bounds;
				Vector2 localPoint = bounds.center + bounds.extents.y * Vector3.up;
				return Transform.TransformPoint(localPoint);
			}
		}

		public override void AttachToSocket(DressItemSocket socket)
		{
			base.AttachToSocket(socket);

			if (Prop)
			{
				Prop.OnAttach();
			}

			Stencil.OnAttach();
		}

		public override void OnReveal(DressItemStash stash)
		{
			base.OnReveal(stash);

			Hanger = GetComponentInParent<BodysuitHanger>();
			Hanger.Rock();

			if (Prop)
			{
				Prop.OnReveal();
			}

			Stencil.OnReveal();

			UpdateStencilRef();
		}

		public override void OnStash()
		{
			base.OnStash();

			if (Prop)
			{
				Prop.OnStash();
			}

			Stencil.OnStash();

			RemoveStencilRef();
		}

		protected override void Update()
		{
			base.Update();

			if (Hanger)
			{
				Hanger.Align(this);
			}
		}

		protected override void Grab(Touch touch)
		{
			base.Grab(touch);

			// Grabbing gives the hanger a push and drops the reference, so Update stops realigning
			// the suit.
			if (Hanger)
			{
				Hanger.Rock();
				Hanger = null;
			}

			if (Prop)
			{
				Prop.OnGrab();
			}

			Stencil.OnGrab();
		}

		void UpdateStencilRef()
		{
			// Starts at 2 and doubles until a value no other suit holds is found; with 2 and 4
			// taken, the suit gets 8. The value recorded is read back from the pattern's material,
			// where the setter wrote it.
			int exponent = 1;
			int value    = (int) Mathf.Pow(2f, exponent);

			while (StencilRefValues.Contains(value))
			{
				value = (int) Mathf.Pow(2f, ++exponent);
			}

			StencilRef = value;

			StencilRefValues.Add(StencilRef);
		}

		void RemoveStencilRef()
		{
			StencilRefValues.Remove(StencilRef);
		}
	}
}

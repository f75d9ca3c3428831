/*
 * Shows a saved photo for one baby, or a default object when there is none. The photos are kept as
 * textures in the current WorldState under a key built from the baby name. Set and get do nothing,
 * or give null, without a WorldState. The display updates only in OnEnable, so a photo saved while
 * the object is enabled appears the next time it is enabled.
 */
namespace Babies.World
{
	using System;
	using UnityEngine;

	public partial class BabyPhoto : MonoBehaviour
	{
		[SerializeField]
		protected BabyPuppet.BabyName m_BabyName;
		
		[SerializeField]
		protected GameObject m_DefaultObject;
		
		[SerializeField]
		protected GameObject m_PhotoObject;
	}

	public partial class BabyPhoto
	{
		[NonSerialized]
		protected Renderer m_PhotoRenderer;

		public static Texture GetPhoto(BabyPuppet.BabyName babyName)
		{
			Texture texture = null;
			if (WorldState.Current)
			{
				// A read leaves the photo in place; a missing key or an entry that is not a texture
				// gives null.
				texture = WorldState.Current.Restore(GetKey(babyName), remove: false) as Texture;
			}
			return texture;
		}
		public static void SetPhoto(BabyPuppet.BabyName babyName, Texture value)
		{
			if (WorldState.Current)
			{
				WorldState.Current.Save(GetKey(babyName), value);
			}
		}
		protected static string GetKey(BabyPuppet.BabyName babyName)
		{
			// For example, this gives "BabyPhotoTexture-" followed by the enum member's name.
			return string.Format("BabyPhotoTexture-{0}", babyName);
		}

		public BabyPuppet.BabyName BabyName
		{
			get { return m_BabyName; }
		}
		public GameObject DefaultObject
		{
			get { return m_DefaultObject; }
		}
		public GameObject PhotoObject
		{
			get { return m_PhotoObject; }
		}
		public Renderer PhotoRenderer
		{
			// Cached after the first lookup on the photo object.
			get { return m_PhotoRenderer = m_PhotoRenderer ?? PhotoObject.GetComponent<Renderer>(); }
		}

		void OnEnable()
		{
			Refresh();
		}

		protected void Refresh()
		{
			var texture = GetPhoto(BabyName);
			// The texture the renderer showed is destroyed when the stored photo differs, so the
			// previous photo does not stay in memory after the material switches to the new one.
			if (texture != PhotoRenderer.material.mainTexture)
			{ UnityEngine.Object.Destroy(PhotoRenderer.material.mainTexture); }
			// Exactly one of the two objects is active: the photo when a texture exists, the
			// default otherwise.
			DefaultObject.SetActive(texture == null);
			PhotoObject.SetActive(texture != null);
			PhotoRenderer.material.mainTexture = texture;
		}
	}
}

/*
 * Spawns a new gift copy at this object's position. Categories are the Gifts lists of GiftList
 * children. SpawnGift makes up to ten random tries to avoid the previous category, then up to ten
 * to avoid the last gift chosen from that category, and wraps the copy in a copy of a box unless
 * the gift starts unwrapped. "New Gift" audio plays half a second later.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;
using SagoAudio;

using Object = UnityEngine.Object;

namespace Babies.Birthday {
	public class GiftController : MonoBehaviour {
		private Transform m_Transform;
		/// <summary>
		/// Each inner list is one category, the same list instance that a GiftList holds.
		/// </summary>
		private List<List<Gift>> m_AllGiftTypes;
		private BoxList m_BoxList;
		private Dictionary<List<Gift>, Gift> m_SpawnedGifts;
		private AudioSet m_AudioSet;
		
		#region Properties

		public Transform Transform {
			get {
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}
		
		private List<List<Gift>> AllGiftTypes {
			get {
				// Built once on first read, so GiftLists added later are not seen.
				if (m_AllGiftTypes == null) {
					m_AllGiftTypes = new List<List<Gift>>();
					
					IEnumerable<GiftList> userSets = new List<GiftList>(GetComponentsInChildren<GiftList>());
					foreach (GiftList giftList in userSets) {
						m_AllGiftTypes.Add(giftList.Gifts);
					}
				}
				return m_AllGiftTypes;
			}
		}
		
		private List<Giftbox> Giftboxes {
			get {
				m_BoxList = m_BoxList ?? GetComponentInChildren<BoxList>();
				return m_BoxList.Boxes;
			}
		}
		
		private Dictionary<List<Gift>, Gift> SpawnedGifts {
			get {
				if (m_SpawnedGifts == null) {
					// Keyed by list instance. A null value means nothing has been spawned from
					// that category yet.
					m_SpawnedGifts = new Dictionary<List<Gift>, Gift>();
					foreach (List<Gift> type in AllGiftTypes) {
						m_SpawnedGifts[type] = null;
					}
				}
				return m_SpawnedGifts;
			}
		}
		
		public AudioSet AudioSet {
			get {
				m_AudioSet = m_AudioSet ?? GetComponentInChildren<AudioSet>();
				return m_AudioSet;
			}
		}
		
		private List<Gift> PreviousGiftType {
			get; set;
		}
		
		private Giftbox PreviousGiftbox {
			get; set;
		}
		#endregion
		
		#region Methods
		public Gift SpawnGift() {
			int numLoops = 0;
			List<Gift> category = null;
			// Needs at least one category. With only one, all ten tries pick it, the loop ends and
			// a message is logged.
			while (numLoops < 10 && (category == null || category == PreviousGiftType)) {
				category = AllGiftTypes[UnityEngine.Random.Range(0, AllGiftTypes.Count)];
				numLoops++;
			}
			
			numLoops = 0;
			if (category == PreviousGiftType) {
				Debug.Log("Can not get a new Gift category! Is there only one?");
			}
			PreviousGiftType = category;
			
			Gift toSpawn = null;
			// Compares template references, so the new copy differs from the last template chosen
			// in this category.
			while (numLoops < 10 && (toSpawn == null || toSpawn == SpawnedGifts[category])) {
				toSpawn = category[UnityEngine.Random.Range(0, category.Count)];
				numLoops++;
			}
			if (toSpawn == SpawnedGifts[category]) {
				Debug.Log("Can not get a different gift than last time. Is there only one gift for this category?");
			}
			SpawnedGifts[category] = toSpawn;
			
			GameObject newGift = Object.Instantiate(toSpawn.gameObject);
			newGift.GetComponent<Transform>().position = Transform.position;
			// Parenting after positioning keeps the world position. The copy is activated because
			// GiftList hides the templates.
			newGift.GetComponent<Transform>().parent = Transform.parent;
			newGift.SetActive(true);
			
			Gift giftScript = newGift.GetComponent<Gift>();
			if (!giftScript.StartUnwrapped && Giftboxes.Count > 0) {
				Giftbox giftbox = null;
				numLoops = 0;
				// At most 10 tries for a box prefab other than the last one; the gift gets a copy of it.
				while (numLoops < 10 && (giftbox == null || giftbox == PreviousGiftbox)) {
					giftbox = Giftboxes[UnityEngine.Random.Range(0, Giftboxes.Count)];
					numLoops++;
				}
				PreviousGiftbox = giftbox;
				giftScript.Wrap(Object.Instantiate(giftbox.gameObject).GetComponent<Giftbox>());
			}
			
			// Runs on the controller, so the sound plays even if the gift is already gone.
			StartCoroutine(GiftAudio());
			
			return giftScript;
		}
		
		private IEnumerator GiftAudio() {
			yield return new WaitForSeconds(0.5f);
			
			AudioSet.Play("New Gift");
		}	
		#endregion
	}
}

/*
 * Scriptable asset holding four serialized strings that locate another asset: an asset bundle
 * name, an asset GUID, an asset path and a resource path. Each property reads its field directly,
 * and each setter writes only when the new value differs, so setting an equal value leaves the
 * field untouched.
 */
using UnityEngine;

namespace TalveLio
{
	public class ResourceReference : ScriptableObject
	{
		[SerializeField]
		protected string m_AssetBundleName;
		[SerializeField]
		protected string m_AssetGuid;
		[SerializeField]
		protected string m_AssetPath;
		[SerializeField]
		protected string m_ResourcePath;

		public ResourceReference()
			: base() { }

		public string AssetBundleName
		{
			get
			{
				return m_AssetBundleName;
			}

			set
			{
				if(m_AssetBundleName != value)
				{
					m_AssetBundleName = value;
				}
			}
		}

		public string AssetGuid
		{
			get
			{
				return m_AssetGuid;
			}

			set
			{
				if(m_AssetGuid != value)
				{
					m_AssetGuid = value;
				}
			}
		}

		public string AssetPath
		{
			get
			{
				return m_AssetPath;
			}

			set
			{
				if(m_AssetPath != value)
				{
					m_AssetPath = value;
				}
			}
		}

		public string ResourcePath
		{
			get
			{
				return m_ResourcePath;
			}

			set
			{
				if(m_ResourcePath != value)
				{
					m_ResourcePath = value;
				}
			}
		}
	}
}

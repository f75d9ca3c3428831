/*
 * Places an object on a sphere around its parent. ApplySphericalCoords has to be called before the
 * inspector values move the transform.
 */
using UnityEngine;

// A socket which lets things be attached to the Puppet's face
public class FaceFoodSocket : MonoBehaviour 
{
	[Header("Spherical")]
	[SerializeField]
	[Range(0.01f, 2.0f)]
	public float Radius;
	[SerializeField]
	[Range(-90.0f, 90.0f)]
	public float PolarAngle;
	[SerializeField]
	[Range(-130.0f, 130.0f)]
	public float AzimuthalAngle;

	private Transform m_Transform;

	public Transform Transform
	{
		get
		{
			m_Transform = m_Transform ?? GetComponent<Transform>();
			return m_Transform;
		}
	}

	public void ApplySphericalCoords()
	{
		// Adding 90 shifts the -90..90 polar slider into 0..180 degrees before conversion to
		// radians.
		Transform.localPosition = TalveLio.MathUtil.SphericalToCartesian
			(
				Radius, 
				(PolarAngle + 90.0f) * Mathf.Deg2Rad, 
				AzimuthalAngle * Mathf.Deg2Rad
			);
	}
}

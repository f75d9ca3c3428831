/*
 * Pairs a BabyName value with a Mesh, both assigned in the Inspector.
 */
using UnityEngine;
using BabyPuppet;

namespace Babies.Utils
{
	public class BabyNameMeshPair : MonoBehaviour
	{
		[SerializeField] public BabyName BabyName;
		[SerializeField] public Mesh Mesh;
	}
}

/*
 * Attribute that records one Type, fixed by its constructor and read through Type.
 */
using System;
using UnityEngine;

namespace TalveLio
{
	public class ResourceReferenceTypeAttribute : Attribute
	{
		public ResourceReferenceTypeAttribute(Type type)
		{
			this.Type = type;
		}

		public Type Type { get; protected set; }
	}
}

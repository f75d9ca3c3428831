using System;
using UnityEngine;

namespace TalveLio
{
	// Editor only: the inspector edits the int field as a mask of EnumType's flags.
	public class EnumMaskAttribute : PropertyAttribute
	{
		public EnumMaskAttribute(Type enumType)
		{
			EnumType = enumType;
		}

		public Type EnumType { get; private set; }
	}
}

using System;
using UnityEngine;

namespace TalveLio
{
	// Editor only: the inspector greys the field out while the static method MethodName of Type,
	// given the inspected object, returns true. Nothing reads it at run time.
	public class DisableAttribute : PropertyAttribute
	{
		public DisableAttribute(Type type, string methodName)
		{
			Type = type;
			MethodName = methodName;
		}

		public Type Type { get; private set; }
		public string MethodName { get; private set; }
	}
}

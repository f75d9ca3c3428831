/*
 * Two Json.NET contract resolvers that rename each serialized property through string extensions,
 * one turning underscore words into PascalCase, the other turning PascalCase into underscore case.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TalveLio
{
	/// <summary>
	/// Maps property names to PascalCase JSON names through UnderscoreWordsToPascalCase.
	/// </summary>
	public class PascalCasePropertyNameContractResolver : DefaultContractResolver
	{
		public PascalCasePropertyNameContractResolver()
			: base() { }

		protected override string ResolvePropertyName(string propertyName)
		{
			return propertyName.UnderscoreWordsToPascalCase();
		}
	}

	public class UnderscoreLowerCasePropertyNameContractResolver : DefaultContractResolver
	{
		public UnderscoreLowerCasePropertyNameContractResolver()
			: base() { }

		protected override string ResolvePropertyName(string propertyName)
		{
			// Json.NET calls this per member name while building a contract.
			return propertyName.PascalToUnderscoreCase();
		}
	}
}

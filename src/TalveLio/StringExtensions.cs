using System.Text;

namespace TalveLio
{
	public static class StringExtensions
	{
		// "first_name" -> "FirstName": each word between underscores gets an upper-case first
		// letter and keeps the rest as it is; the underscores go.
		public static string UnderscoreWordsToPascalCase(this string value)
		{
			var builder = new StringBuilder(value.Length);
			foreach(string word in value.Split('_'))
			{
				if(word.Length == 0) continue;
				builder.Append(char.ToUpperInvariant(word[0]));
				builder.Append(word, 1, word.Length - 1);
			}
			return builder.ToString();
		}

		// "FirstName" -> "first_name", "UserID" -> "user_id", "HTTPServer" -> "http_server": an
		// underscore goes before each word's capital, then everything is lower case.
		public static string PascalToUnderscoreCase(this string value)
		{
			var builder = new StringBuilder(value.Length + 4);
			for(int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				if(char.IsUpper(c) && i > 0 && value[i - 1] != '_')
				{
					bool afterLower = !char.IsUpper(value[i - 1]);
					bool endsAcronym = i + 1 < value.Length && char.IsLower(value[i + 1]);
					if(afterLower || endsAcronym) builder.Append('_');
				}
				builder.Append(char.ToLowerInvariant(c));
			}
			return builder.ToString();
		}
	}
}

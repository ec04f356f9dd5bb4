/*
 * Uppercases the first character and each character after whitespace, e.g. "hello big world" gives
 * "Hello Big World"; null throws and an empty string is returned as is.
 */
using System;
using System.Text;

namespace barracudalib.utils
{
	public class StringTool
	{
		public static string CapitalizeWords(string value)
		{
			if(value == null) throw new ArgumentNullException("value");
			if(value.Length == 0) return value;

			StringBuilder result = new StringBuilder(value);
			result[0] = char.ToUpper(result[0]);
			for(int i=1; i<result.Length; ++i) {
				if(char.IsWhiteSpace(result[i-1])) result[i] = char.ToUpper(result[i]);
			}
			return result.ToString();
		}
	}
}

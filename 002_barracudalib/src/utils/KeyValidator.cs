using System;
using System.Text;
using System.Text.RegularExpressions;

namespace barracudalib.utils
{
	/// <summary> Class Verify which does the following
	///
	/// 1) Checks whether a key matches a predefined keyPattern.
	/// 2) Contains a method Verify() which checks the 
	///    characters in a verified key comply to the rules
	///    for licensekey verification.
	/// </summary>
	public sealed class KeyValidator
	{
		public string Key {
			get { return key; }
			set { key = value; }
		}

		/// <summary>
		/// Pattern symbols: '%' and '^' positions feed the checksum, '#' and '?' only need to match
		/// the character class.
		/// </summary>
		private const char NUMERIC_CHECKED   = '%';
		private const char NUMERIC_IGNORED   = '#';
		private const char ALPHABETIC_CHECKED      = '^';
		private const char ALPHABETIC_IGNORED      = '?';

		private string key;
		/// <summary>
		/// Example key shape: 24 characters, four dashes; 9 positions are checked.
		/// </summary>
		private string keyPattern = "^#%%-?^^?-^???-%%%%-%##%";

		public KeyValidator(string key)
		{
			// Upper-cased so ComputeCheckSum only needs to handle 'A'-'Z'; a null key becomes
			// empty and fails the pattern match.
			this.key = (key == null) ? string.Empty : key.ToUpper();
		}
		
		public KeyValidator(string keyPattern, string key) : this(key)
		{
			this.keyPattern = keyPattern;
		}

		/// <summary>
		/// Verify indexes the key by pattern position, so it runs only after the pattern matched
		/// and the lengths are known to line up.
		/// </summary>
		public bool IsValid()
		{
			bool isValid = false;

			if (MatchKeyWithPattern())
			{
				isValid = Verify();
			}

			return isValid;
		}

		/// <summary> Matches key with pre-set pattern </summary>
		/// <returns>
		/// true if matches
		/// false when doesn't
		/// </returns>
		private bool MatchKeyWithPattern()
		{
			string pattern = CreateRegexPattern(keyPattern);
			// The built regex has no anchors, so IsMatch also accepts a key with extra text around
			// a matching part.
			Regex rex = new Regex(pattern);

			return rex.IsMatch(key);
		}

		private string CreateRegexPattern(string keyPattern) {
			StringBuilder pattern = new StringBuilder(keyPattern.Length);

			foreach (char c in keyPattern) {
				switch(c) {
					case ALPHABETIC_CHECKED:
					case ALPHABETIC_IGNORED:
						pattern.Append("[a-zA-Z]");break;
					case NUMERIC_CHECKED:
					case NUMERIC_IGNORED:
						pattern.Append("[0-9]");break;
					case '-': 
						pattern.Append("-");break;
					// '<' and '>' add nothing to the regex but still count as positions in
					// Verify's loop, shifting key indexes against pattern indexes.
					case '<':
					case '>':
						break;
					default: throw new ArgumentException(string.Format("The character '{0}' is not allowed.", c));
				}
			}

			return pattern.ToString();
		}

		/// <summary> Verify method
		/// checksums all relevant items in key
		/// relevant are all values checked on % and ^ in pattern
		/// </summary>
		private bool Verify() {
			// Array sized to the number of checked positions so j never overruns it.
			char[] digitsToValidate = new char[CountDigitsToValidate(keyPattern, new char[] { ALPHABETIC_CHECKED, NUMERIC_CHECKED })];
			int j = 0;
			
			//copy all digits to validate to new char array
			for (int i=0; i < keyPattern.Length; i++) {
				if (keyPattern[i] == NUMERIC_CHECKED || keyPattern[i] == ALPHABETIC_CHECKED) {
					digitsToValidate[j++] = key[i];
				}
			}
			
			int checkSum = ComputeCheckSum(digitsToValidate);
			
			//Verify/validate the new key again
			//check if key validates
			return (checkSum % 7 == 0);
		}
		
		private int ComputeCheckSum(char[] digitsToValidate) {
			int checkSum = 0;
			
			foreach (char d in digitsToValidate) {
				if (d >= 'A' && d <= 'Z') {
					checkSum += (d - 'A');
				} else if (d >= '0' && d <= '9') {
					checkSum += (d - '0');
				}
			}
			
			return checkSum;
		}
		private int CountDigitsToValidate(string s, char[] charsToCount) {
			int count = 0;
			
			for (int i = 0; i < s.Length; i++) {
				for (int j = 0; j < charsToCount.Length; j++) {
					if (s[i] == charsToCount[j]) {
						count++;
					}
				}
			}
			return count;
		}
	}
}

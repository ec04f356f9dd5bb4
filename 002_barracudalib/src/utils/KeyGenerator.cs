/*
 * Produces random keys from a pattern string in two passes. NextKey walks the pattern, filling
 * unchecked digit and letter markers with random characters at once, copying dashes, and leaving
 * checked markers as placeholders. ReplaceAliases then fills every checked placeholder except the
 * last with a random character, sums their values through ComputeCheckSum, and writes a check
 * digit into the last checked position. One Random instance drives both passes, so with the same
 * seed and pattern the key sequence repeats.
 */
using System;
using System.Security.Cryptography;

namespace barracudalib.utils
{
    /// <summary>
    /// Generates a new valid key.
    /// </summary>
    public sealed class KeyGenerator
    {
        private string keyPattern = "^#%%-?^^?-^???-%%%%-%##%";
        private const char NUMERIC_CHECKED = '%';
        private const char NUMERIC_IGNORED = '#';
        private const char ALPHABETIC_CHECKED = '^';
        private const char ALPHABETIC_IGNORED = '?';
        private readonly char[] VALID_ALIASES = new char[] { NUMERIC_CHECKED, ALPHABETIC_CHECKED };

        private int randomSeed = 684531215;
        private Random random;

        /// <summary>
        /// Creates a new instance of KeyGenerator with given pattern.
        /// </summary>
        /// <param name="keyPattern">The pattern for the key generation.
        /// See GetKeyPattern for details.</param>
        public KeyGenerator(string keyPattern)
        {
            this.keyPattern = keyPattern;
            this.random = new Random();
        }

        /// <summary>
        /// Creates a new instance of KeyGenerator with given pattern and random seed.
        /// </summary>
        /// <param name="keyPattern">The pattern for the key generation.
        /// See GetKeyPattern for details.</param>
        /// <param name="randomSeed">The random seed. Must be greater than 100<sup>pow(NUM_OF_CHEKSUM_DIGITS,2)</sup>!</param>
        public KeyGenerator(string keyPattern, int randomSeed)
            : this(keyPattern)
        {
            this.randomSeed = randomSeed;
            this.random = new Random(randomSeed);
        }

        /// <summary>
        /// Gets the next generated key
        /// </summary>
        public string NextKey()
        {
            char[] key = new char[keyPattern.Length];
            int i = 0;
            char c;
            foreach (char currentChar in keyPattern)
            {
                switch (currentChar)
                {
                    case NUMERIC_CHECKED:
                        key[i++] = NUMERIC_CHECKED;
                        break;
                    case NUMERIC_IGNORED:
                        // Random.Next excludes its upper bound, so codes 48 to 57 give '0' to '9',
                        // and below, 65 to 90 give 'A' to 'Z'.
                        key[i++] = (char)random.Next(48, 58);
                        break;
                    case ALPHABETIC_CHECKED:
                        key[i++] = ALPHABETIC_CHECKED;
                        break;
                    case ALPHABETIC_IGNORED:
                        c = (char)random.Next(65, 91);
                        key[i++] = c;
                        break;
                    case '-':
                        key[i++] = '-';
                        break;
                    default:
                        break;
                }
            }
            return ReplaceAliases(key);
        }

        /// <summary>
        /// Replaces all aliases to valid chars.
        /// </summary>
        private String ReplaceAliases(char[] chars)
        {
            // The first pass counts the checked placeholders and finds the last one, which will
            // hold the check digit. With no checked marker in the pattern, lastAlias stays -1 and
            // the final assignment throws IndexOutOfRangeException.
            int lastAlias = -1;
            int numCheck = 0;
            int i;
            for (i = 0; i < chars.Length; i++)
            {
                if (chars[i] == ALPHABETIC_CHECKED || chars[i] == NUMERIC_CHECKED)
                {
                    lastAlias = i;
                    numCheck++;
                }
            }

            // The array is sized to include the last placeholder, but that slot is never filled;
            // it stays 0 and adds nothing to the sum.
            int[] checkDigits = new int[numCheck];

            int rnd = 0;
            int checkI = 0;
            int temp;

            // The loop stops before lastAlias, so every checked placeholder except the last gets a
            // random character, and each character's code is recorded in order.
            for (i = 0; i < lastAlias; i++)
            {
                if (chars[i] == ALPHABETIC_CHECKED)
                {
                    do
                    {
                        rnd = random.Next(65, 91);
                        chars[i] = (char)rnd;
                    }
                    while (rnd < 65 || rnd > 90);
                    checkDigits[checkI++] = rnd;
                }

                if (chars[i] == NUMERIC_CHECKED)
                {
                    // With the exclusive upper bound, checked digits range only over codes 48 to
                    // 56, that is '0' to '8'.
                    rnd = random.Next(48, 57);
                    chars[i] = (char)rnd;
                    checkDigits[checkI++] = rnd;
                }
            }
            int sum = ComputeCheckSum(checkDigits);

            // The check character is '0' plus (7 minus sum mod 7), so it always falls in '1' to
            // '7'. For example, a sum of 17 gives 17 % 7 = 3 and 7 - 3 = 4, which yields '4'.
            chars[lastAlias] = (char)(48 + (7 - (sum % 7)));

            string result = new string(chars);

            return result;
        }

        /// <summary>
        /// Letters count as A=0 through Z=25 and digits count at their face value; any other code
        /// adds nothing to the sum.
        /// </summary>
        private int ComputeCheckSum(int[] digitsToValidate)
        {
            int sum = 0;
            foreach (int digit in digitsToValidate)
            {
                if (digit >= 65 && digit <= 90)
                {
                    sum += (digit - 65);
                }
                else if (digit >= 48 && digit <= 57)
                {
                    sum += (digit - 48);
                }
                Console.WriteLine(digit);
            }
            return sum;
        }
    }
}

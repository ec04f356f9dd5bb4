/*
 * Checks the key generator and validator against one pattern, plus the word-capitalizing and
 * trace-file helpers.
 */
using System;
using System.IO;
using barracudalib;
using barracudalib.utils;
using Xunit;

namespace barracuda.Tests
{
    public class UtilsTests
    {
        private const string KEY_PATTERN = "^#%%-?^^?-^???-%%%%-%##%";

        [Fact]
        public void KeyGeneratorMakesKeysOfThePatternsShape()
        {
            // A generated key must be a capital letter and three digits, then two groups of four
            // capitals, then two groups of four digits.
            Assert.Matches("^[A-Z][0-9]{3}-[A-Z]{4}-[A-Z]{4}-[0-9]{4}-[0-9]{4}$", new KeyGenerator(KEY_PATTERN).NextKey());
        }

        [Fact]
        public void KeyValidatorRefusesWrongShapeWrongCheckSumAndNoKey()
        {
            Assert.False(new KeyValidator(KEY_PATTERN, "A000-AAAA").IsValid());
            // The right shape, but the checked positions add up to 1, not a multiple of 7.
            Assert.False(new KeyValidator(KEY_PATTERN, "A000-AAAA-AAAA-0000-0001").IsValid());
            // A null key is reported as invalid rather than throwing.
            Assert.False(new KeyValidator(KEY_PATTERN, null).IsValid());
            // Pattern "^#X" against "A1B" must end in ArgumentException, whether the constructor
            // or IsValid raises it.
            Assert.Throws<ArgumentException>(() => new KeyValidator("^#X", "A1B").IsValid());
        }

        [Fact]
        public void CapitalizeWordsUppercasesTheFirstLetterOfEachWord()
        {
            Assert.Equal("Hello WORLD", StringTool.CapitalizeWords("hello wORLD"));
            Assert.Equal("", StringTool.CapitalizeWords(""));
            // An empty string stays empty, and null throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => StringTool.CapitalizeWords(null));
        }

        [Fact]
        public void TracerWritesItsLinesIntoItsFile()
        {
            string file = Path.GetTempFileName();
            new TracerClass(file).DoTraceLine("synced 3 tracks");

            // FileShare.ReadWrite lets the file be read while the tracer may still hold it open
            // for writing.
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // TrimEnd drops the line break. Only the ending is checked, so whatever precedes
                // the message on the line is free.
                Assert.EndsWith(" synced 3 tracks", reader.ReadToEnd().TrimEnd());
            }
        }
    }
}

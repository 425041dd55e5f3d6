/*
 * Checks StringUtils text handling: escaping plain text into RTF and back, skipping RTF
 * destination groups, decoding escapes, and word wrapping. It also checks NewNaturalComparer
 * ordering.
 */
using System;
using System.Collections.Generic;
using CymeTec;
using Xunit;

namespace CymeTec.Tests
{
    public class TextTests
    {
        [Fact]
        public void PlainTextSurvivesTheRtfRoundTrip()
        {
            string text = @"Braces {and} back\slash" + Environment.NewLine + "second line";
            string rtf = StringUtils.PlainTextToRtf(text);
            string[] lines = StringUtils.RTFToText(rtf).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            // Lines are trimmed before comparing, so only their content must survive the round
            // trip.
            Assert.Equal(new[] { @"Braces {and} back\slash", "second line" }, Array.ConvertAll(lines, l => l.Trim()));
        }

        [Fact]
        public void RtfDestinationsAreSkippedAndEscapesDecoded()
        {
            string rtf = @"{\rtf1\ansi\deff0{\fonttbl{\f0\froman Times;}{\f1 Arial;}}{\colortbl;\red255\green0\blue0;}" +
                         @"{\*\generator Writer;}{\info{\title Secret}}\pard\f0\fs24 Caf\'e9\tab {\b bold}\par " +
                         @"\u8364?uro \{x\}\line end}";
            Assert.Equal("Café\tbold" + Environment.NewLine + "€uro {x}" + Environment.NewLine + "end",
                StringUtils.RTFToText(rtf));
        }

        [Fact]
        public void WrapBreaksAtSpacesAndCutsLongWords()
        {
            Assert.Equal("aaa\r\nbbb\r\n", StringUtils.Wrap("aaa bbb", 5));
            Assert.Equal("abcde\r\nfg\r\n", StringUtils.Wrap("abcdefg", 5));
            Assert.Equal("one\r\n\r\ntwo\r\n", StringUtils.Wrap("one\n\ntwo", 10));
            // Width 0 returns the text as given, with no CRLF added.
            Assert.Equal("a\nb", StringUtils.Wrap("a\nb", 0));
            Assert.Equal(string.Empty, StringUtils.Wrap(null, 5));
        }

        [Fact]
        public void NaturalComparerSortsNumbersByValue()
        {
            List<string> names = new List<string> { "Text200", "Text10", "Text 2", "Text1", "Text30", "Text" };
            using (NewNaturalComparer comparer = new NewNaturalComparer())
            {
                // Runs of digits compare by value, so Text10 sorts after Text 2 and Text200 comes
                // last.
                names.Sort(comparer);
            }
            Assert.Equal(new[] { "Text", "Text1", "Text 2", "Text10", "Text30", "Text200" }, names);
        }
    }
}

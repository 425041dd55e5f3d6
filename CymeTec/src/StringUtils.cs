namespace CymeTec {
  using System;
  using System.Linq;
  using System.Text;

  public static class StringUtils {
    public static bool IsValidElementSymbol(string symbol) {
      bool hasAlpha = false;

      if (String.IsNullOrEmpty(symbol)) {
        return false;
      }

      // Non-ASCII characters become '?' in the ASCII round trip, so any difference means the
      // symbol is not pure ASCII.
      string toASCII = Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(symbol));
      if (symbol != toASCII) {
        return false;
      }

      // ToUTF8 trims first. One ASCII letter anywhere is enough, so "1a" passes.
      string toUTF8 = symbol.ToUTF8();
      for (int j = 0, n = toUTF8.Length; j < n; j++) {
        char c = toUTF8[j];
        if ((c >= 'a' && c <= 'z') ||
            (c >= 'A' && c <= 'Z')) {
          hasAlpha = true;
          break;
        }
      }

      return hasAlpha;
    }

    public static string ChangeCharacter(string spgr, int index, char newChar) {
      StringBuilder sb = new StringBuilder(spgr);
      // Index must be within [0, Length), or the StringBuilder indexer throws.
      sb[index] = newChar;
      return sb.ToString();
    }

    public static string ToUTF8(this string s, bool trim = true) {
      // Encoding.Default is the system ANSI code page here, so these bytes are re-read as UTF-8.
      // Null input throws.
      byte[] code_field = Encoding.Default.GetBytes(trim ? s.Trim() : s);
      return Encoding.UTF8.GetString(code_field);
    }

    public static string FromUTF8(this string s) {
      byte[] code_field = Encoding.UTF8.GetBytes(s.Trim());
      return Encoding.Default.GetString(code_field);
    }

    public static string ShortToTwoChars(ushort num) {
      // High byte first, for example 0x4142 gives "AB".
      return string.Empty + Convert.ToChar(num >> 8) + Convert.ToChar(num & 0x00FF);
    }

    public static long FourCharsToLong(string cs) {
      // Packs the first four characters big-endian, for example "ABCD" gives 0x41424344. At least
      // four characters are required.
      long val = ((short)cs[0] << 24) +
                  ((short)cs[1] << 16) +
                  ((short)cs[2] << 8) +
                  (short)cs[3];
      // EXIF pads a single byte string with spaces.
      if (cs[3] == 0) {
        // A NUL fourth character adds 0x20, giving the same code as a space-padded one.
        val += ' ';
      }

      return val;
    }

    public static string Truncate(this string value, int maxLength) {
      if (String.IsNullOrEmpty(value)) {
        return value;
      }

      // A negative maxLength makes Substring throw.
      return value.Length <= maxLength ? value : value.Substring(0, maxLength);
    }

    public static string Capitalize(this string input) {
      switch (input) {
        case null: throw new ArgumentNullException("input");
        case "": throw new ArgumentException(string.Format("{0} cannot be empty", "input"), "input");
        // Only the first character is upper-cased, using the current culture. The rest is left as
        // is.
        default: return input.First().ToString().ToUpper() + input.Substring(1);
      }
    }

    private const string _newline = "\r\n";
    private const string _singlenewline = "\n";

    /// <summary>
    /// Replaces line breaks with Windows style (\r\n)
    /// </summary>
    /// <param name="the_string">The original string.</param>
    /// <param name="width">The maximum line length.</param>
    /// <returns>A string with lines in \r\n format.</returns>
    public static string Wrap(string the_string, int width) {
      if (String.IsNullOrEmpty(the_string)) {
        return String.Empty;
      }

      int pos, next;
      StringBuilder sb = new StringBuilder();

      // Lucidity check
      if (width < 1) {
        // Input reaches this point non-empty, so width < 1 returns it with its line endings
        // unchanged.
        return the_string;
      }

      // Parse each line of text
      for (pos = 0; pos < the_string.Length; pos = next) {
        // Find end of line
        int eol = the_string.IndexOf(_newline, pos);
        // A lone newline before the next "\r\n" ends this line first.
        if (eol != -1 && the_string.IndexOf(_singlenewline, pos) < eol) {
          eol = -1;
        }

        if (eol == -1) {
          eol = the_string.IndexOf(_singlenewline, pos);
          if (eol == -1) {
            // A last line without a terminator still gets "\r\n", so the output always ends with
            // "\r\n".
            next = eol = the_string.Length;
          } else {
            next = eol + _singlenewline.Length;
          }
        } else {
          next = eol + _newline.Length;
        }

        // Copy this line of text, breaking into smaller lines as needed
        if (eol > pos) {
          do {
            int len = eol - pos;

            if (len > width) {
              // Only reached when the remaining text is longer than width, which keeps text[pos +
              // max - 1] in range.
              len = BreakLine(the_string, pos, width);
            }

            sb.Append(the_string, pos, len);
            sb.Append(_newline);

            // Trim whitespace following break
            pos += len;

            // Whitespace at a break is dropped so continuation lines do not start with spaces.
            while (pos < eol && Char.IsWhiteSpace(the_string[pos])) {
              pos++;
            }
          } while (eol > pos);
        } else {
          // A blank input line stays as a blank output line.
          sb.Append(_newline); // Empty line
        }
      }

      return sb.ToString();
    }

    /// <summary>
    /// Locates position to break the given line so as to avoid
    /// breaking words.
    /// </summary>
    /// <param name="text">String that contains line of text</param>
    /// <param name="pos">Index where line of text starts</param>
    /// <param name="max">Maximum line length</param>
    /// <returns>The modified line length</returns>
    private static int BreakLine(string text,
                                int pos,
                                int max) {
      // Find last whitespace in line
      int i = max - 1;
      // For "aaa bbb" with max 5, this stops on the space at index 3; the next loop backs up to
      // index 2, giving length 3 ("aaa").
      while (i >= 0 && !Char.IsWhiteSpace(text[pos + i])) {
        i--;
      }

      if (i < 0) {
        // A word longer than max is cut mid-word.
        return max; // No whitespace found; break at maximum length
      }

      // Find start of whitespace
      while (i >= 0 && Char.IsWhiteSpace(text[pos + i])) {
        i--;
      }

      // Return length of text before whitespace
      return i + 1;
    }

    public static string RTFToText(string inputRft) {
      return RichTextStripper.StripRichTextFormat(inputRft);
    }

    public static string PlainTextToRtf(string plainText) {
      // Escape special RTF characters.
      string escapedText = plainText.Replace(@"\", @"\\")
                                      .Replace(@"{", @"\{")
                                      .Replace(@"}", @"\}");

      // Add 1980's RTF boilerplate. Use ANSI (not Unicode) for max RicherTextBox support.
      return @"{\rtf1\ansi{\fonttbl\f0\fswiss Segoe UI;}\f0\pard " +
         escapedText.Replace(Environment.NewLine, @" \par ") +
         @" }";

    }

  }

}

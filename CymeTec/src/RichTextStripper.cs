namespace CymeTec {
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Text;

  /// <summary>
  /// Turns RTF into plain text: control words and group braces go, destination groups are skipped
  /// whole, \par and \line give a line break, \tab a tab, \'hh and \uN their characters.
  /// </summary>
  public static class RichTextStripper {
    /// <summary>
    /// Groups opened by these words hold no body text and are skipped up to their closing brace.
    /// </summary>
    private static readonly HashSet<string> _destinations = new HashSet<string> {
      "fonttbl", "colortbl", "stylesheet", "info", "pict"
    };

    public static string StripRichTextFormat(string inputRtf) {
      if (inputRtf == null) {
        return null;
      }

      // \'hh escapes are single bytes in Windows code page 1252.
      Encoding ansi = Encoding.GetEncoding(1252);
      StringBuilder sb = new StringBuilder();
      Stack<bool> groups = new Stack<bool>();
      bool skip = false;
      int uc = 1;
      int toSkip = 0;
      int i = 0;
      int n = inputRtf.Length;

      while (i < n) {
        char c = inputRtf[i++];
        if (c == '{') {
          groups.Push(skip);
        } else if (c == '}') {
          // An unmatched '}' turns skipping off.
          skip = groups.Count > 0 ? groups.Pop() : false;
        } else if (c == '\r' || c == '\n') {
          // Line ends in RTF source carry no text.
        } else if (c != '\\') {
          Append(sb, c.ToString(), skip, ref toSkip);
        } else if (i < n) {
          c = inputRtf[i++];
          if (c == '\\' || c == '{' || c == '}') {
            Append(sb, c.ToString(), skip, ref toSkip);
          } else if (c == '\'' && i + 2 <= n) {
            // Non-hex digits make byte.Parse throw FormatException.
            byte b = byte.Parse(inputRtf.Substring(i, 2), NumberStyles.HexNumber);
            i += 2;
            Append(sb, ansi.GetString(new[] { b }), skip, ref toSkip);
          } else if (c == '*') {
            // \* marks a destination a reader may ignore, so its whole group is skipped.
            skip = true;
          } else if (c == '~') {
            Append(sb, " ", skip, ref toSkip);
          } else if (c == '_') {
            Append(sb, "-", skip, ref toSkip);
          } else if (char.IsLetter(c)) {
            int start = i - 1;
            while (i < n && char.IsLetter(inputRtf[i])) {
              i++;
            }
            // Example: "\fs24 x" gives the word fs and the parameter 24; the space is consumed as
            // a delimiter, leaving x.
            string word = inputRtf.Substring(start, i - start);
            start = i;
            if (i < n && (inputRtf[i] == '-' || char.IsDigit(inputRtf[i]))) {
              i++;
              while (i < n && char.IsDigit(inputRtf[i])) {
                i++;
              }
            }
            // A control word without digits gets parameter 0.
            int param = i > start ? int.Parse(inputRtf.Substring(start, i - start), CultureInfo.InvariantCulture) : 0;
            if (i < n && inputRtf[i] == ' ') {
              i++;
            }

            if (_destinations.Contains(word)) {
              skip = true;
            } else if (word == "par" || word == "line") {
              sb.Append(skip ? "" : Environment.NewLine);
            } else if (word == "tab") {
              sb.Append(skip ? "" : "\t");
            } else if (word == "uc") {
              uc = param;
            } else if (word == "u") {
              // Negative values wrap into 0..65535, so -1 gives 65535. This is written directly,
              // not through Append, so it does not use up a pending fallback count.
              sb.Append(skip ? "" : ((char)(param < 0 ? param + 65536 : param)).ToString());
              toSkip = uc;
            }
          }
        }
      }

      return sb.ToString();
    }

    /// <summary>
    /// Each call counts as one character, so a \'hh escape used as a fallback is dropped whole.
    /// </summary>
    private static void Append(StringBuilder sb, string text, bool skip, ref int toSkip) {
      // The characters standing in for a \uN character are dropped.
      if (toSkip > 0) {
        toSkip--;
      } else if (!skip) {
        sb.Append(text);
      }
    }
  }
}

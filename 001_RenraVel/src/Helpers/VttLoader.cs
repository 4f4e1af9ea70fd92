/*
 * Turns WebVTT text into Cue2 records holding start seconds, end seconds and one line of text.
 * LoadFromFileAsync reads the whole file and hands it to ParseToCue2, which finds timing lines and
 * gathers the text under each.
 */
using System.Text.RegularExpressions;
using Zalrator.Contracts.Shared;

namespace RenraVel.Helpers;

public static class VttLoader
{
  /// <summary>
  /// Hours must have two digits, so short mm:ss.mmm timings do not match and their cues are
  /// skipped. Text after the end stamp is ignored.
  /// </summary>
  private static readonly Regex TimeLine =
    new(@"(?<s>\d{2}:\d{2}:\d{2}\.\d{3})\s*-->\s*(?<e>\d{2}:\d{2}:\d{2}\.\d{3})",
      RegexOptions.Compiled);

  public static async Task<List<Cue2>> LoadFromFileAsync(string fullPath, CancellationToken ct = default)
  {
    if (!File.Exists(fullPath))
    {
      throw new FileNotFoundException("VTT file not found.", fullPath);
    }

    using var fs = File.OpenRead(fullPath);
    using var r = new StreamReader(fs);
    var content = await r.ReadToEndAsync();
    return ParseToCue2(content);
  }

  public static List<Cue2> ParseToCue2(string vtt)
  {
    var lines = vtt.Replace("\r", "").Split('\n');
    List<Cue2> list = [];

    for (var i = 0; i < lines.Length; i++)
    {
      var m = TimeLine.Match(lines[i]);
      if (!m.Success)
      {
        continue;
      }

      var start = ParseTimestampToSeconds(m.Groups["s"].Value);
      var end = ParseTimestampToSeconds(m.Groups["e"].Value);

      // collect text lines until an empty line
      var textLines = new List<string>();
      // Text runs to the first blank line, and the loop's own increment then steps past it.
      // Example: 00:00:01.500 --> 00:00:04.000 over "Hello" and "there" gives Cue2(1.5, 4, "Hello
      // there"). A cue with no text is dropped.
      i++;
      while (i < lines.Length && !string.IsNullOrWhiteSpace(lines[i]))
      {
        textLines.Add(lines[i]);
        i++;
      }

      var one = string.Join(" ", textLines);
      one = Regex.Replace(one, @"\s*\r?\n\s*", " ");
      one = Regex.Replace(one, @"\s{2,}", " ").Trim();

      if (one.Length > 0)
      {
        list.Add(new Cue2(start, end, one));
      }
    }

    return list;
  }

  private static string StripTags(string s)
  {
    return Regex.Replace(s, "<.*?>", string.Empty);
  }

  private static double ParseTimestampToSeconds(string ts)
  {
    // For example, 00:01:02.250 becomes 62.25.
    var t = TimeSpan.Parse(ts); // handles hh:mm:ss.mmm
    return t.TotalSeconds; // wanted a double
  }
}

/*
 * Cuts text into sentences, dialog entries and chunks, and marks long comma or semicolon clauses
 * with the fullwidth solidus "／" as a chunk break. SplitIntoDialog passes each line through
 * SplitSpeakerAndContent and then SplitIntoSentences. SplitIntoSentences in turn uses
 * SplitSentencesKeepTrailingClosers and InsertChunkBreaker. SplitIntoChunks, ToChunkPlain,
 * ToChunkTemp and ToChunkSlash later split on, flatten or swap out those marks. The methods keep
 * no state; the static fields are read-only tables and a threshold.
 */
namespace Zalrator.Data.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// Counts ASCII or fullwidth colons in the first 200 characters; one or two gives false,
        /// and three or more needs a line that starts with non-colon text and then a colon.
        /// Example: "A: hi\nB: yo\nA: ok" is true, while "Note: x" is false.
        /// </summary>
        public static bool IsDialog(this string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return false;

            int colons = text == null ? 0 : text.Take(200).Count(c => c == ':' || c == '：');
            if (colons == 0) return false;

            if (colons >= 3)
            {
                var lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                return lines.Any(line =>
                    System.Text.RegularExpressions.Regex.IsMatch(line, @"^[^:：]+[：:]\s?")
                );
            }

            return false;
        }

        /// <summary>
        /// SplitIntoSentences swaps these dots for "∯" so they don't end a sentence; the match is
        /// an exact, case-sensitive replace anywhere in the text.
        /// </summary>
        private static readonly string[] Abbreviations = new[] {
            "Mr.", "Mrs.", "Ms.", "Dr.", "Prof.", "Sr.", "Jr.", "St.",
            "etc.", "e.g.", "i.e.", "a.m.", "p.m.", "..." // and ellipsis
        };

        private static readonly HashSet<char> SentenceEndChars = new()
        {
            '.', '!', '?', '。', '！', '？'
        };

        /// <summary>
        /// A closer right after a sentence end stays with that sentence, so `"Go."` keeps its
        /// closing quote.
        /// </summary>
        private static readonly HashSet<char> TrailingClosers = new()
        {
            '"', '”', '’', '」', '』', ')', ']', '}', '〉', '》'
        };

        /// <summary>
        /// The clause left of a separator needs more than this many ASCII letters before
        /// InsertChunkBreaker adds a "／".
        /// </summary>
        private static readonly int min_size = 16;

        /// <summary>
        /// If the text has no "／" yet, every ASCII comma or semicolon and its spaces becomes ",／"
        /// or ";／". Each line is then cut after . ! ? 。 ！ ？ without abbreviation protection or
        /// closer handling, so "Mr. Li" splits after "Mr.".
        /// </summary>
        public static string[] SplitIntoSentencesX(this string text, string lineBreaker = "---")
        {
            if (string.IsNullOrWhiteSpace(text)) return Array.Empty<string>();

            if (!text.Contains("／"))
            {
                text = System.Text.RegularExpressions.Regex.Replace(text, @"\s*,\s*", ",／");
                text = System.Text.RegularExpressions.Regex.Replace(text, @"\s*;\s*", ";／");
            }

            var lines = text.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
            var results = new List<string>();

            foreach (var line in lines)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    if (!string.IsNullOrEmpty(lineBreaker))
                        results.Add(lineBreaker);
                    continue;
                }

                // Split by sentence punctuation, keeping it
                var parts = System.Text.RegularExpressions.Regex.Split(line.Trim(), @"(?<=[!！?？\.。])");

                foreach (var part in parts)
                {
                    var trimmed = part.Trim();
                    if (trimmed.Length > 0)
                        results.Add(trimmed);
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Blank lines always add lineBreaker, even the empty default, so paragraph gaps stay as ""
        /// entries. Any "∯" already in the input comes out as ".".
        /// </summary>
        public static string[] SplitIntoSentences(this string text, string lineBreaker = "")
        {
            if (string.IsNullOrWhiteSpace(text)) return Array.Empty<string>();

            // Temporarily protect abbreviations
            foreach (var abbr in Abbreviations)
                text = text.Replace(abbr, abbr.Replace(".", "∯")); // protect dots

            var lines = text.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
            var results = new List<string>();

            foreach (var line in lines)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    results.Add(lineBreaker);
                    continue;
                }

                foreach (var sentence in SplitSentencesKeepTrailingClosers(line.Trim()))
                {
                    var clean = sentence.Trim();

                    if (!clean.Contains("／"))
                    {
                        // If no explicit separators exist, try to auto-insert a '，/' after early long clause
                        clean = InsertChunkBreaker(clean, ',');
                        clean = InsertChunkBreaker(clean, ';');
                    }

                    // Restore dots in abbreviations
                    clean = clean.Replace("∯", ".");

                    results.Add(clean); // sentence end preserved in original
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Extends each cut past TrailingClosers, yields the slice and resumes there; i = end - 1
        /// lets i++ land on the cut. Text after the last end is yielded unterminated, and "Wait?!"
        /// yields "Wait?" and "!".
        /// </summary>
        private static IEnumerable<string> SplitSentencesKeepTrailingClosers(string s)
        {
            int start = 0;

            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];

                if (SentenceEndChars.Contains(c))
                {
                    int end = i + 1;

                    while (end < s.Length && TrailingClosers.Contains(s[end]))
                        end++;

                    yield return s.Substring(start, end - start);

                    start = end;
                    i = end - 1;
                }
            }

            if (start < s.Length)
                yield return s.Substring(start);
        }
        /// <summary>
        /// A match consumes its right clause, so the separator right after it is never examined; in
        /// "A, B, C" only the first comma can get a slash. Example: "Although it was raining
        /// heavily, we left" has 27 letters on the left, which is over 16, so it becomes
        /// "…heavily,／we left". "Yes, we did" has 3 and stays. A left clause with no Latin letters
        /// counts as 0 and never gets a slash.
        /// </summary>
        private static string InsertChunkBreaker(string text, char separator)
        {
            // Look for "A?,／B?" patterns with early and late text
            return System.Text.RegularExpressions.Regex.Replace(
                text,
                $@"([^,{separator}]+)\{separator}\s*([^,{separator}]+)",
                m =>
                {
                    var left = m.Groups[1].Value.Trim();
                    var right = m.Groups[2].Value.Trim();

                    if (System.Text.RegularExpressions.Regex.Replace(left, "[^A-Za-z]", "").Length <= min_size) // heuristic: less than minimum gets no slash
                        return $"{left}{separator} {right}";  // "keep，B"

                    return $"{left}{separator}／{right}";    // "A，／B"
                }
            );
        }

        /// <summary>
        /// Quote characters are stripped from both ends of the content before splitting; `Anna:
        /// "Hi. Bye."` gives "Anna: Hi." and "Anna: Bye.". A line like "Bob:" that has no content
        /// yields nothing.
        /// </summary>
        public static string[] SplitIntoDialog(this string text, string lineBreaker = "---")
        {
            if (string.IsNullOrWhiteSpace(text)) return Array.Empty<string>();

            var lines = text.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
            var results = new List<string>();

            foreach (var raw in lines)
            {
                var line = raw.Trim();

                if (string.IsNullOrEmpty(line))
                {
                    if (!string.IsNullOrEmpty(lineBreaker))
                        results.Add(lineBreaker);
                    continue;
                }

                // Extract speaker and content
                var (speaker, content) = SplitSpeakerAndContent(line);

                // Strip quotes around speech *before* splitting into sentences
                var trimmedContent = System.Text.RegularExpressions.Regex.Replace(
                    content,
                    @"^[""“”‘’「」『』]+|[""“”‘’「」『』]+$",
                    ""
                );

                // Split content into sentences
                var sentences = SplitIntoSentences(trimmedContent);

                foreach (var sentence in sentences)
                    results.Add($"{speaker}: {sentence}");
            }

            return results.ToArray();
        }

        /// <summary>
        /// Newline is always a delimiter, and delimiters must not be null. With keepDelimiterAtEnd
        /// the cut falls after every delimiter character, so "a\n\nb" trims to "a", "", "b", and
        /// the empty middle becomes lineBreaker. Without it, runs are consumed whole and only a
        /// leading delimiter leaves an empty part.
        /// </summary>
        public static string[] SplitInto(
            this string text,
            string delimiters,
            string lineBreaker = "",
            bool keepDelimiterAtEnd = true
        )
        {
            if (string.IsNullOrWhiteSpace(text))
                return Array.Empty<string>();

            // Normalize line endings
            text = text.Replace("\r\n", "\n").Replace("\r", "\n");

            // Ensure newline is always a valid delimiter
            if (!delimiters.Contains("\n"))
                delimiters += "\n";

            // Escape delimiters so they’re treated literally in regex
            var escaped = System.Text.RegularExpressions.Regex.Escape(delimiters);

            // Build regex pattern
            var pattern = keepDelimiterAtEnd
                ? $"(?<=[{escaped}]+)"   // keep delimiters at end
                : $"[{escaped}]+";       // split without keeping

            // Perform split
            var rawParts = System.Text.RegularExpressions.Regex.Split(text, pattern)
                            ?? Array.Empty<string>();

            // Clean and add lineBreakers
            var result = new List<string>();
            // Stops breakers from stacking; a final empty part, as after a trailing delimiter,
            // adds none.
            bool previousWasBreak = false;

            for (int i = 0; i < rawParts.Length; i++)
            {
                var part = rawParts[i].Trim();
                if (part.Length > 0)
                {
                    result.Add(part);
                    previousWasBreak = false;
                }
                else
                {
                    // Only add lineBreaker if not the last segment
                    // and not preceded by one
                    if (!string.IsNullOrEmpty(lineBreaker) && !previousWasBreak && i < rawParts.Length - 1)
                    {
                        result.Add(lineBreaker);
                        previousWasBreak = true;
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// "A,／B" gives "A," and "B"; the marks and newlines are dropped and no breakers are added.
        /// </summary>
        public static string[] SplitIntoChunks(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return Array.Empty<string>();

            return SplitInto(text, "／", "", false);
        }

        /// <summary>
        /// Only the whole text is trimmed, so inner blank lines stay as "" and each line keeps its
        /// own spaces.
        /// </summary>
        public static string[] SplitIntoLines(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return Array.Empty<string>();

            var lines = text.Trim()
                            .Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);

            return lines;
        }

        /// <summary>
        /// "Tom: Hi: there" gives ("Tom", "Hi: there"), and ": hi" gives the narrator with "hi".
        /// </summary>
        public static (string Speaker, string Content) SplitSpeakerAndContent(
            this string line,
            string narrator = "(Narrator)")
        {
            if (string.IsNullOrWhiteSpace(line))
                return (narrator, string.Empty);

            var trimmed = line.Trim();
            var idx = trimmed.IndexOfAny(new[] { ':', '：' });

            if (idx >= 0)
            {
                var speaker = trimmed.Substring(0, idx).Trim();
                var content = trimmed.Substring(idx + 1).Trim();

                if (string.IsNullOrWhiteSpace(speaker))
                    speaker = narrator;

                return (speaker, content);
            }

            // No colon → entire line is narration
            return (narrator, trimmed);
        }

        /// <summary>
        /// Empty entries are kept, so "" breakers become blank lines.
        /// </summary>
        public static string JoinLines(this string[] parts)
            => string.Join(Environment.NewLine, parts.Where(p => p != null));

        /// <summary>
        /// "A,／B" reads "A, B".
        /// </summary>
        public static string ToChunkPlain(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return "";

            // Handle spaces before/after
            return System.Text.RegularExpressions.Regex.Replace(text, @"\s*／\s*", " ");
        }

        /// <summary>
        /// Together with ToChunkTemp, this makes a round trip that also turns any "|||" already in
        /// the text into "／".
        /// </summary>
        public static string ToChunkSlash(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return "";

            return text.Replace("|||", "／");
        }

        public static string ToChunkTemp(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return "";

            return text.Replace("／", "|||");
        }

        /// <summary>
        /// The comma or semicolon itself is replaced: "a, b; c" becomes "a／b／c", or "a；／b；／c" with
        /// useSemicolon.
        /// </summary>
        public static string NormalizeCommaSemicolon(this string text, bool useSemicolon = false)
        {
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            var replacement = useSemicolon ? "；／" : "／";

            // Replace "comma/semicolon + any spaces" → "；/" or "/"
            return System.Text.RegularExpressions.Regex.Replace(
                text,
                @"\s*[,;]\s*",  // matches "," or ";" with any surrounding spaces
                replacement
            );
        }

        /// <summary>
        /// Replacing "\r\n" first stops one Windows line end from becoming two "\n".
        /// </summary>
        public static string NormalizeNewLine(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // Replace Windows (\r\n) and old Mac (\r) with Unix-style (\n)
            return text.Replace("\r\n", "\n").Replace("\r", "\n");
        }

        /// <summary>
        /// Where the platform newline is "\r\n", existing "\r\n" pairs gain a second "\r"; running
        /// NormalizeNewLine first avoids this.
        /// </summary>
        public static string ToPlatformNewLine(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // Replace Unix-style \n with the platform’s native newline
            return text.Replace("\n", Environment.NewLine);
        }
    }
}

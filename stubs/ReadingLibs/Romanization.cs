// Stand-in for the Romanization library (not served by NuGet): hands the text on to the AnyAscii package.
using System.Text;

namespace Romanization.Chinese
{
    /// <summary>Han to toneless pinyin, one syllable per character, e.g. 北京 → "bei jing".</summary>
    public class HanyuPinyin
    {
        public string Process(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var sb = new StringBuilder();
            bool lastWasHan = false;
            foreach (Rune r in text.EnumerateRunes())
            {
                bool han = r.Value is (>= 0x3400 and <= 0x4DBF) or (>= 0x4E00 and <= 0x9FFF) or (>= 0xF900 and <= 0xFAFF) or (>= 0x20000 and <= 0x3FFFF);
                string ascii = AnyAscii.Transliteration.Transliterate(r.ToString());
                if (han && lastWasHan && ascii.Length > 0)
                    sb.Append(' ');
                sb.Append(han ? ascii.ToLowerInvariant() : ascii);
                lastWasHan = han && ascii.Length > 0;
            }
            return sb.ToString();
        }
    }
}

namespace Romanization.Korean
{
    /// <summary>Hangul to Latin letters, e.g. 한국어 → "hangugeo" (letter by letter, no sound-change rules).</summary>
    public class RevisedRomanization
    {
        public string Process(string text) => string.IsNullOrEmpty(text)
            ? text
            : AnyAscii.Transliteration.Transliterate(text).ToLowerInvariant();
    }
}

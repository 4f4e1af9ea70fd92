// Stand-in for Lucene.Net.Analysis.Kuromoji (not served by NuGet): splits by script runs, no dictionary.
using System.Globalization;
using System.Text;
using Lucene.Net.Analysis.Ja.Dict;
using Lucene.Net.Analysis.Ja.TokenAttributes;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Util;

namespace Lucene.Net.Analysis.Ja
{
    public enum JapaneseTokenizerMode { NORMAL, SEARCH, EXTENDED }

    /// <summary>
    /// Tokens are runs of one script (Han, hiragana, katakana, other letters/digits); whitespace
    /// separates them and each punctuation or symbol character is a token of its own.
    /// </summary>
    public sealed class JapaneseTokenizer : Tokenizer
    {
        private enum Script { None, Han, Hiragana, Katakana, Word, Punct }

        private readonly bool discardPunctuation;
        private readonly ICharTermAttribute termAtt;
        private readonly IOffsetAttribute offsetAtt;
        private readonly IPartOfSpeechAttribute posAtt;
        private readonly IBaseFormAttribute baseFormAtt;
        private readonly IReadingAttribute readingAtt;
        private string text = "";
        private int pos;

        /// <summary>
        /// The user dictionary and the mode are ignored here, so SEARCH and EXTENDED split text
        /// just as NORMAL does. Kuromoji segments by its dictionary, and its modes change how it
        /// splits compounds and unknown words.
        /// </summary>
        public JapaneseTokenizer(TextReader input, UserDictionary userDictionary, bool discardPunctuation, JapaneseTokenizerMode mode)
            : base(input)
        {
            this.discardPunctuation = discardPunctuation;
            termAtt = AddAttribute<ICharTermAttribute>();
            offsetAtt = AddAttribute<IOffsetAttribute>();
            posAtt = AddAttribute<IPartOfSpeechAttribute>();
            baseFormAtt = AddAttribute<IBaseFormAttribute>();
            readingAtt = AddAttribute<IReadingAttribute>();
        }

        public override void Reset()
        {
            base.Reset();
            text = m_input.ReadToEnd();
            pos = 0;
        }

        public override bool IncrementToken()
        {
            ClearAttributes();
            while (pos < text.Length)
            {
                int start = pos;
                Script script = Classify(text, pos, out int width);
                pos += width;
                if (script == Script.None)
                    continue;
                if (script != Script.Punct)
                {
                    // Extend the run; combining marks stay with the run they follow.
                    while (pos < text.Length)
                    {
                        Script next = Classify(text, pos, out int w);
                        bool mark = CharUnicodeInfo.GetUnicodeCategory(text, pos) is UnicodeCategory.NonSpacingMark or UnicodeCategory.SpacingCombiningMark;
                        if (next != script && !mark)
                            break;
                        pos += w;
                    }
                }
                else if (discardPunctuation)
                {
                    continue;
                }

                string surface = text.Substring(start, pos - start);
                termAtt.SetEmpty().Append(surface);
                offsetAtt.SetOffset(CorrectOffset(start), CorrectOffset(pos));
                // The part of speech comes only from the script here: every hiragana run is tagged
                // as a particle, and a digit run as a number noun. Kuromoji takes each token's
                // part of speech from its dictionary entry.
                posAtt.SetPartOfSpeech(script switch
                {
                    Script.Hiragana => "助詞",
                    Script.Punct => "記号,一般",
                    Script.Word when surface.All(char.IsDigit) => "名詞,数",
                    _ => "名詞,一般",
                });
                baseFormAtt.SetBaseForm(surface);
                // Han and other runs get no reading here, while Kuromoji gives dictionary words,
                // kanji included, a katakana reading.
                readingAtt.SetReading(script switch
                {
                    Script.Katakana => surface,
                    Script.Hiragana => HiraganaToKatakana(surface),
                    _ => null,
                });
                return true;
            }
            return false;
        }

        public override void End()
        {
            base.End();
            int final = CorrectOffset(text.Length);
            offsetAtt.SetOffset(final, final);
        }

        private static Script Classify(string s, int i, out int width)
        {
            int cp = CodePointAt(s, i, out width);
            if (cp is >= 0x3041 and <= 0x309F) return Script.Hiragana;
            if (cp is (>= 0x30A0 and <= 0x30FF and not 0x30FB) or (>= 0x31F0 and <= 0x31FF) or (>= 0xFF66 and <= 0xFF9F)) return Script.Katakana;
            if (cp is (>= 0x3400 and <= 0x4DBF) or (>= 0x4E00 and <= 0x9FFF) or (>= 0xF900 and <= 0xFAFF)
                or (>= 0x20000 and <= 0x3FFFF) or 0x3005 or 0x3006 or 0x3007) return Script.Han;
            if (Rune.IsWhiteSpace(new Rune(cp))) return Script.None;
            if (Rune.IsLetterOrDigit(new Rune(cp))) return Script.Word;
            return Script.Punct;
        }

        private static string HiraganaToKatakana(string s)
        {
            var chars = s.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                if (chars[i] is (>= '\u3041' and <= '\u3096') or '\u309D' or '\u309E')
                    chars[i] = (char)(chars[i] + 0x60);
            return new string(chars);
        }

        /// <summary>The code point at <paramref name="i"/>; a lone surrogate counts as U+FFFD.</summary>
        private static int CodePointAt(string s, int i, out int width)
        {
            if (char.IsHighSurrogate(s[i]) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
            {
                width = 2;
                return char.ConvertToUtf32(s[i], s[i + 1]);
            }
            width = 1;
            return char.IsSurrogate(s[i]) ? 0xFFFD : s[i];
        }
    }
}

namespace Lucene.Net.Analysis.Ja.Dict
{
    /// <summary>Accepted for the constructor's signature; the stand-in has no dictionary to extend.</summary>
    public sealed class UserDictionary
    {
    }
}

namespace Lucene.Net.Analysis.Ja.TokenAttributes
{
    // Lucene's default attribute factory finds the implementation as the interface's
    // namespace + name without the leading "I", in the interface's assembly.
    public interface IPartOfSpeechAttribute : IAttribute
    {
        string GetPartOfSpeech();
        void SetPartOfSpeech(string partOfSpeech);
    }

    public interface IBaseFormAttribute : IAttribute
    {
        string GetBaseForm();
        void SetBaseForm(string baseForm);
    }

    public interface IReadingAttribute : IAttribute
    {
        string GetReading();
        void SetReading(string reading);
    }

    public sealed class PartOfSpeechAttribute : Util.Attribute, IPartOfSpeechAttribute
    {
        private string value;
        public string GetPartOfSpeech() => value;
        public void SetPartOfSpeech(string partOfSpeech) => value = partOfSpeech;
        public override void Clear() => value = null;
        public override void CopyTo(IAttribute target) => ((IPartOfSpeechAttribute)target).SetPartOfSpeech(value);
        public override void ReflectWith(IAttributeReflector reflector) => reflector.Reflect<IPartOfSpeechAttribute>("partOfSpeech", value);
    }

    public sealed class BaseFormAttribute : Util.Attribute, IBaseFormAttribute
    {
        private string value;
        public string GetBaseForm() => value;
        public void SetBaseForm(string baseForm) => value = baseForm;
        public override void Clear() => value = null;
        public override void CopyTo(IAttribute target) => ((IBaseFormAttribute)target).SetBaseForm(value);
        public override void ReflectWith(IAttributeReflector reflector) => reflector.Reflect<IBaseFormAttribute>("baseForm", value);
    }

    public sealed class ReadingAttribute : Util.Attribute, IReadingAttribute
    {
        private string value;
        public string GetReading() => value;
        public void SetReading(string reading) => value = reading;
        public override void Clear() => value = null;
        public override void CopyTo(IAttribute target) => ((IReadingAttribute)target).SetReading(value);
        public override void ReflectWith(IAttributeReflector reflector) => reflector.Reflect<IReadingAttribute>("reading", value);
    }
}

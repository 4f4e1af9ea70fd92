// Stand-in for MeCab / MeCab.DotNet with mecab-ko-dic (not served by NuGet): splits by script, no dictionary.
using System.Globalization;
using System.Text;

namespace MeCab
{
    public class MeCabParam
    {
        /// <summary>Kept for the caller's setup; the stand-in reads no dictionary files.</summary>
        public string DicDir { get; set; }
    }

    public enum MeCabNodeStat { Nor, Unk, Bos, Eos, Eon }

    public class MeCabNode
    {
        public MeCabNode Prev { get; internal set; }
        public MeCabNode Next { get; internal set; }
        public MeCabNodeStat Stat { get; internal set; }
        public string Surface { get; internal set; } = "";
        /// <summary>mecab-ko-dic shape: POS,meaning,final consonant (T/F),reading,type,first POS,last POS,expression.</summary>
        public string Feature { get; internal set; } = "";
    }

    /// <summary>
    /// BOS, then one node per Hangul / Latin / digit / Han run (whitespace separates, each symbol is a
    /// node of its own), then EOS.
    /// </summary>
    public sealed class MeCabTagger : IDisposable
    {
        private MeCabTagger() { }

        public static MeCabTagger Create(MeCabParam param) => new MeCabTagger();

        /// <summary>
        /// Each script run is a single node here, so a Hangul word stays one NNG node together with
        /// any particle or ending attached to it, and Unk is never set. MeCab with mecab-ko-dic
        /// splits text into morphemes by its dictionary and tags each one.
        /// </summary>
        public MeCabNode ParseToNode(string text)
        {
            text ??= "";
            var bos = new MeCabNode { Stat = MeCabNodeStat.Bos, Feature = "BOS/EOS,*,*,*,*,*,*,*" };
            MeCabNode last = bos;
            int i = 0;
            while (i < text.Length)
            {
                string tag = Tag(text, i, out int width);
                int start = i;
                i += width;
                if (tag == null)
                    continue;
                if (!tag.StartsWith('S') || tag is "SL" or "SH" or "SN")
                {
                    while (i < text.Length && Tag(text, i, out int w) == tag)
                        i += w;
                }
                string surface = text.Substring(start, i - start);
                string final = tag == "NNG" ? (HasFinalConsonant(surface[^1]) ? "T" : "F") : "*";
                string reading = tag == "NNG" ? surface : "*";
                last = Link(last, new MeCabNode { Stat = MeCabNodeStat.Nor, Surface = surface, Feature = $"{tag},*,{final},{reading},*,*,*,*" });
            }
            Link(last, new MeCabNode { Stat = MeCabNodeStat.Eos, Feature = "BOS/EOS,*,*,*,*,*,*,*" });
            return bos;
        }

        public void Dispose() { }

        private static MeCabNode Link(MeCabNode prev, MeCabNode node)
        {
            prev.Next = node;
            node.Prev = prev;
            return node;
        }

        private static bool HasFinalConsonant(char c) => c is >= '\uAC00' and <= '\uD7A3' && (c - 0xAC00) % 28 != 0;

        /// <summary>mecab-ko-dic tag for the character at <paramref name="i"/>; null for whitespace.</summary>
        private static string Tag(string s, int i, out int width)
        {
            Rune.DecodeFromUtf16(s.AsSpan(i), out Rune r, out width);
            int cp = r.Value;
            if (Rune.IsWhiteSpace(r)) return null;
            if (cp is (>= 0xAC00 and <= 0xD7A3) or (>= 0x1100 and <= 0x11FF) or (>= 0x3130 and <= 0x318F)) return "NNG";
            if (Rune.IsDigit(r)) return "SN";
            if (cp is (>= 0x3400 and <= 0x4DBF) or (>= 0x4E00 and <= 0x9FFF) or (>= 0xF900 and <= 0xFAFF) or (>= 0x20000 and <= 0x3FFFF)) return "SH";
            if (Rune.IsLetter(r)) return "SL";
            switch (cp)
            {
                case '.': case '?': case '!': return "SF";
                case ',': case '·': case '/': case ':': return "SC";
                case '…': return "SE";
                case '-': case '~': return "SO";
            }
            return Rune.GetUnicodeCategory(r) switch
            {
                UnicodeCategory.OpenPunctuation or UnicodeCategory.InitialQuotePunctuation => "SSO",
                UnicodeCategory.ClosePunctuation or UnicodeCategory.FinalQuotePunctuation => "SSC",
                _ => "SY",
            };
        }
    }
}

namespace MeCab.Extension.IpaDic
{
    public static class MeCabNodeExtension
    {
        /// <summary>The first feature field: the part-of-speech tag (e.g. "NNG", "SF").</summary>
        public static string GetPartsOfSpeech(this MeCabNode node)
        {
            if (string.IsNullOrEmpty(node?.Feature))
                return null;
            int comma = node.Feature.IndexOf(',');
            return comma < 0 ? node.Feature : node.Feature[..comma];
        }
    }
}

/*
 * Picks a Lucene.Net 4.8 analyzer by language code, so that German, French, Spanish and Italian
 * text gets language-specific stemming and stop words, and all other text uses the standard
 * analyzer.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.De;
using Lucene.Net.Analysis.Es;
using Lucene.Net.Analysis.Fr;
using Lucene.Net.Analysis.It;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Util;

namespace RenraVel.Services.Lucene
{
    public static class LuceneAnalyzerFactory
    {
        public static Analyzer Create(string lang)
        {
            // 統一 key
            lang = (lang ?? "en").ToLowerInvariant();

            return lang switch
            {
                "de" => new GermanAnalyzer(LuceneVersion.LUCENE_48),
                "fr" => new FrenchAnalyzer(LuceneVersion.LUCENE_48),
                "es" => new SpanishAnalyzer(LuceneVersion.LUCENE_48),
                "it" => new ItalianAnalyzer(LuceneVersion.LUCENE_48),
                _ => new StandardAnalyzer(LuceneVersion.LUCENE_48), // 英文 / 預設
            };
        }
    }
}

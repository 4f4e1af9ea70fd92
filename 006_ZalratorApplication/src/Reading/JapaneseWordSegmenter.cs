/*
 * Tokenizes Japanese text with Lucene's Kuromoji JapaneseTokenizer and turns each term into a
 * SegmentToken. Each token carries offsets from the tokenizer, the base form as its lemma, the
 * part-of-speech string and a hiragana reading. Content-word parts of speech that are not
 * punctuation become Word tokens with a lexeme key; everything else becomes Other. ResolveAt and
 * ResolveRange re-run Tokenize on the full text on every call and select tokens by their offsets.
 */
using Zalrator.Application.Helpers;
using Zalrator.Contracts.Shared;
using Lucene.Net.Analysis.Ja;
using Lucene.Net.Analysis.Ja.Dict;
using Lucene.Net.Analysis.Ja.TokenAttributes;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Util;

namespace Zalrator.Application.Reading;

public sealed class JapaneseWordSegmenter : IWordSegmenter
{
	private static readonly LuceneVersion Lver = LuceneVersion.LUCENE_48;

	public IReadOnlyList<SegmentToken> Tokenize(
		string langTarget,
		string text,
		SegmentOptions? options = null)
	{
		options ??= new SegmentOptions();

		if (string.IsNullOrWhiteSpace(text))
			return Array.Empty<SegmentToken>();

		var result = new List<SegmentToken>();

		using var reader = new StringReader(text);
		// Because punctuation is not discarded, punctuation terms still arrive here and get
		// classified as Other rather than vanishing. SEARCH mode also splits long compound nouns
		// into smaller terms.
		using var tokenizer = new JapaneseTokenizer(
			reader,
			userDictionary: null,
			discardPunctuation: false,
			mode: JapaneseTokenizerMode.SEARCH); // SEARCH mode works better for segmentation

		var termAttr = tokenizer.AddAttribute<ICharTermAttribute>();
		var offsetAttr = tokenizer.AddAttribute<IOffsetAttribute>();
		var posAttr = tokenizer.AddAttribute<IPartOfSpeechAttribute>();
		var baseFormAttr = tokenizer.AddAttribute<IBaseFormAttribute>();
		var readingAttr = tokenizer.AddAttribute<IReadingAttribute>();

		// The Lucene token-stream contract needs Reset before the first IncrementToken and End
		// after the last one; the attributes registered above are refilled on each IncrementToken.
		tokenizer.Reset();

		while (tokenizer.IncrementToken())
		{
			var surface = termAttr.ToString() ?? "";
			// The offsets come straight from the tokenizer, so they index the original text with
			// no string search.
			var start = offsetAttr.StartOffset;
			var end = offsetAttr.EndOffset;

			if (string.IsNullOrWhiteSpace(surface))
				continue;

			var partOfSpeech = posAttr.GetPartOfSpeech(); // e.g. 名詞,一般
			var baseForm = baseFormAttr.GetBaseForm();     // lemma / dictionary form
			var reading = KatakanaToHiragana(readingAttr.GetReading());

			// A reading equal to the surface adds nothing and becomes null: a hiragana verb like
			// "する" has the katakana reading "スル", which converts back to "する".
			var ttsReading = string.IsNullOrWhiteSpace(reading) || reading == surface
				? null
				: reading;

			var isPunctuation = SegmentTextHelper.IsIgnorablePunctuation(surface);
			var kind = IsJapaneseContentWord(partOfSpeech) && !isPunctuation
				? SegmentTokenKind.Word
				: SegmentTokenKind.Other;

			// When the dictionary has no base form, the surface doubles as the lemma.
			var lemma = string.IsNullOrWhiteSpace(baseForm) ? surface : baseForm;
			var lexemeKey = kind == Contracts.Shared.SegmentTokenKind.Word
				? LexemeHelper.MakeLexemeKey(langTarget, surface, lemma: null, dictionaryForm: lemma)
				: null;

			result.Add(new SegmentToken(
				Text: surface,
				Start: start,
				End: end,
				Kind: kind,
				Lemma: lemma,
				DictionaryForm: lemma,
				Reading: ttsReading,
				Pos: partOfSpeech,
				LexemeKey: lexemeKey));
		}

		tokenizer.End();

		return result;
	}

	public SegmentSelection ResolveAt(
		string langTarget,
		string text,
		int caretIndex,
		SegmentOptions? options = null)
	{
		var token = Tokenize(langTarget, text, options)
			.FirstOrDefault(x => x.Start <= caretIndex && caretIndex < x.End);

		return token is null
			? new SegmentSelection(
				Text: "",
				Start: caretIndex,
				End: caretIndex,
				TokensInside: Array.Empty<SegmentToken>())
			: new SegmentSelection(
				Text: text.Substring(token.Start, token.End - token.Start),
				Start: token.Start,
				End: token.End,
				TokensInside: [token]);
	}

	public SegmentSelection ResolveRange(
		string langTarget,
		string text,
		int start,
		int end,
		SegmentOptions? options = null)
	{
		// The bounds are used as given, with no clamping or swapping before the overlap test.
		var tokens = Tokenize(langTarget, text, options)
			.Where(t => t.End > start && t.Start < end)
			.ToList();

		if (tokens.Count == 0)
			return new SegmentSelection("", start, end, []);

		var resolvedStart = tokens.Min(x => x.Start);
		var resolvedEnd = tokens.Max(x => x.End);

		return new SegmentSelection(
			Text: text.Substring(resolvedStart, resolvedEnd - resolvedStart),
			Start: resolvedStart,
			End: resolvedEnd,
			TokensInside: tokens);
	}

	private static bool IsJapaneseContentWord(string? pos)
	{
		// A missing part of speech counts as a content word.
		if (string.IsNullOrWhiteSpace(pos))
			return true;

		// Only the leading category is tested: "名詞,一般" matches, while a particle such as "助詞,格助詞"
		// does not.
		return pos.StartsWith("名詞") ||
			   pos.StartsWith("動詞") ||
			   pos.StartsWith("形容詞") ||
			   pos.StartsWith("副詞") ||
			   pos.StartsWith("連体詞") ||
			   pos.StartsWith("感動詞");
	}

	private static string KatakanaToHiragana(string text)
	{
		if (string.IsNullOrEmpty(text))
			return text;

		// Katakana U+30A1–U+30F6 lies exactly 0x60 above its hiragana counterpart, so 'カ' (U+30AB)
		// becomes 'か' (U+304B). Characters outside that range, such as the long-vowel mark 'ー'
		// (U+30FC), pass through unchanged.
		return new string(text.Select(c =>
			c is >= '\u30A1' and <= '\u30F6'
				? (char)(c - 0x60)
				: c).ToArray());
	}

	private static bool ContainsKanji(string text)
	{
		return text.Any(c => c >= '\u4E00' && c <= '\u9FFF');
	}
}

using Zalrator.Application.Helpers;
using Zalrator.Contracts.Shared;
using MeCab;
using MeCab.Extension.IpaDic;
using Romanization.Korean;
using System.Text.RegularExpressions;

namespace Zalrator.Application.Reading;

/// <summary>
/// Segments Korean with MeCab, using the dictionary under Resources/MeCabDict beside the app.
/// </summary>
public sealed class KoreanWordMeCabSegmenter : IWordSegmenter
{
	private static readonly Regex TokenRegex = new(
		@"[\p{IsHangulSyllables}]+|[0-9]+|[a-zA-Z]+",
		RegexOptions.Compiled);

	private MeCabParam _parameter;
	private RevisedRomanization _romanizer = new();

	public KoreanWordMeCabSegmenter()
	{
		_parameter = new MeCabParam
		{
			DicDir = Path.Combine(AppContext.BaseDirectory, "Resources", "MeCabDict")
		};
	}

	public IReadOnlyList<SegmentToken> Tokenize(
		string langTarget,
		string text,
		SegmentOptions? options = null)
	{
		if (string.IsNullOrWhiteSpace(text))
			return [];

		var result = new List<SegmentToken>();

		// A new tagger per call; it is disposed when tokenizing ends.
		using var tagger = MeCabTagger.Create(_parameter);
		var node = tagger.ParseToNode(text);
		int searchFrom = 0;

		for (; node != null; node = node.Next)
		{
			if (node.Stat == MeCabNodeStat.Bos || node.Stat == MeCabNodeStat.Eos)
				continue;

			Console.WriteLine($"{node.Surface}\t{node.Feature}");

			var pos = node.GetPartsOfSpeech();
			var surface = node.Surface;
			var lemma = GetLemma(node);
			// Surfaces are searched in order from the last match end to recover offsets, since
			// only the surface is used here.
			var start = text.IndexOf(surface, searchFrom);
			if (start == -1)
				continue;

			var end = start + surface.Length;

			// Punctuation is skipped but still advances the search position so later words are not
			// matched inside it.
			if (IsPunctuation(node))
			{
				searchFrom = end;
				continue;
			}

			string? ttsReading = null;
			try { ttsReading = _romanizer.Process(surface); }
			catch (Exception ex) { _ = ex.Message; }

			// The tagger always hands us the inflected surface form ("본" rather than the
			// dictionary entry "보다"), so the lemma rides along separately to make sure it
			// freezes as the actual saved word instead of a grammatical fragment.
			var lexemeKey = LexemeHelper.MakeLexemeKey(langTarget, surface, lemma, lemma);
			result.Add(new SegmentToken(
				Text: surface,
				Start: start,
				End: end,
				Kind: SegmentTokenKind.Word,
				Lemma: lemma,
				DictionaryForm: lemma,
				Reading: ttsReading,
				Pos: pos,
				LexemeKey: lexemeKey));

			searchFrom = end;
		}

		return result;
	}

	/// <summary>
	/// Unlike the other segmenters, the selected text is the token's own text.
	/// </summary>
	public SegmentSelection ResolveAt(string langTarget, string text, int caretIndex, SegmentOptions? options = null)
	{
		var token = Tokenize(langTarget, text, options)
			.FirstOrDefault(x => x.Start <= caretIndex && caretIndex < x.End);

		if (token == null)
			return new SegmentSelection("", caretIndex, caretIndex, []);

		return new SegmentSelection(token.Text, token.Start, token.End, [token]);
	}

	/// <summary>
	/// Bounds are clamped, and reversed bounds are swapped.
	/// </summary>
	public SegmentSelection ResolveRange(string langTarget, string text, int start, int end, SegmentOptions? options = null)
	{
		start = Math.Clamp(start, 0, text.Length);
		end = Math.Clamp(end, 0, text.Length);
		if (start > end)
			(start, end) = (end, start);

		var tokens = Tokenize(langTarget, text, options)
			.Where(t => t.End > start && t.Start < end)
			.ToList();

		if (tokens.Count == 0)
			return new SegmentSelection(text.Substring(start, end - start), start, end, []);

		int resolvedStart = tokens.Min(x => x.Start);
		int resolvedEnd = tokens.Max(x => x.End);

		return new SegmentSelection(text.Substring(resolvedStart, resolvedEnd - resolvedStart), resolvedStart, resolvedEnd, tokens);
	}

	public static bool IsPunctuation(MeCabNode node)
	{
		if (string.IsNullOrEmpty(node.Feature))
			return false;

		// Feature tags starting with "S" are symbol classes.
		return node.Feature.Split(',')[0].StartsWith("S");
	}

	public static string GetLemma(MeCabNode node)
	{
		var features = node.Feature.Split(',');
		string pos = features[0];

		// A verb (VV) or adjective (VA), alone or first in a combined tag such as "VV+ETM", gets
		// its dictionary form: the stem, taken from the first morpheme of the eighth (expression)
		// feature when it is not "*" ("보/VV/*+ㄴ/ETM/*" for "본"), plus "다". Everything else
		// keeps the surface.
		if ((pos.StartsWith("VV") || pos.StartsWith("VA")) && features.Length > 7)
		{
			return (features[7] != "*" ? features[7].Split('/')[0] : node.Surface) + "다";
		}

		return node.Surface;
	}

	private static string NormalizeKoreanWord(string word)
	{
		if (string.IsNullOrWhiteSpace(word))
			return word;

		var particles = new[] { "은", "는", "이", "가", "을", "를", "에", "에서", "와", "과", "도", "로", "만" };

		// Longer particles are tried first so "에서" is removed whole, not just "서"; at least two
		// characters must remain.
		foreach (var particle in particles.OrderByDescending(x => x.Length))
		{
			if (word.Length > particle.Length + 1 &&
				word.EndsWith(particle, StringComparison.Ordinal))
			{
				return word[..^particle.Length];
			}
		}

		return word;
	}
}

/*
 * Splits Chinese text into tokens with Jieba and maps each piece back to its character offsets in
 * the original string. Pieces containing a CJK ideograph become Word tokens with a HanyuPinyin
 * reading and a lexeme key; all other pieces become Other tokens. ResolveAt and ResolveRange each
 * re-tokenize the whole text and then select tokens by offset: the token under the caret, or every
 * token overlapping a clamped range, widened to whole-token bounds.
 */
using Zalrator.Application.Helpers;
using Zalrator.Contracts.Shared;
using JiebaNet.Segmenter;
using Romanization.Chinese;

namespace Zalrator.Application.Reading
{
	public sealed class ChineseWordSegmenter : IWordSegmenter
	{
		private readonly JiebaSegmenter _jieba = new();
		private HanyuPinyin _romanizer = new();

		public IReadOnlyList<SegmentToken> Tokenize(
			string langTarget,
			string text,
			SegmentOptions? options = null)
		{
			if (string.IsNullOrWhiteSpace(text))
				return [];

			var words = _jieba.Cut(text, false, true).ToList();
			var result = new List<SegmentToken>();

			// Advancing the search start past each match maps repeated words to successive
			// occurrences: "我们我们" cut as "我们","我们" yields spans 0–2 and 2–4, not 0–2 twice.
			int searchFrom = 0;

			foreach (var word in words)
			{
				// Whitespace pieces are dropped, so spaces never become tokens and leave gaps
				// between token spans.
				if (string.IsNullOrWhiteSpace(word))
					continue;

				var start = text.IndexOf(word, searchFrom, StringComparison.Ordinal);
				// A piece that is not found is skipped without moving searchFrom.
				if (start < 0)
					continue;

				var end = start + word.Length;
				searchFrom = end;

				// Only tokens with a CJK Unified Ideograph (U+4E00–U+9FFF) count as words; digits,
				// Latin and punctuation become Other tokens.
				var kind = IsChineseWord(word)
					? SegmentTokenKind.Word
					: SegmentTokenKind.Other;

				string? ttsReading = null;
				// If romanization throws, the token is still emitted with a null Reading.
				try
				{
					if (kind == Contracts.Shared.SegmentTokenKind.Word)
						ttsReading = _romanizer.Process(word);
				}
				catch (Exception ex) { _ = ex.Message; }

				// The surface word is passed as word, lemma and dictionary form alike.
				var lexemeKey = kind == Contracts.Shared.SegmentTokenKind.Word
					? LexemeHelper.MakeLexemeKey(langTarget, word, word, word)
					: null;

				result.Add(new SegmentToken(
					Text: word,
					Start: start,
					End: end,
					Kind: kind,
					Lemma: word,
					DictionaryForm: word,
					Reading: ttsReading,
					Pos: null,
					LexemeKey: lexemeKey));
			}

			return result;
		}

		public SegmentSelection ResolveAt(
			string langTarget,
			string text,
			int caretIndex,
			SegmentOptions? options = null)
		{
			// Spans are half-open, so a caret sitting exactly at a token's End resolves to the
			// next token, if any.
			var token = Tokenize(langTarget, text, options)
				.FirstOrDefault(x => x.Start <= caretIndex && caretIndex < x.End);

			if (token is null)
			{
				return new SegmentSelection(
					Text: "",
					Start: caretIndex,
					End: caretIndex,
					TokensInside: Array.Empty<SegmentToken>());
			}

			return new SegmentSelection(
				Text: text.Substring(token.Start, token.End - token.Start),
				Start: token.Start,
				End: token.End,
				TokensInside: new[] { token });
		}

		public SegmentSelection ResolveRange(
			 string langTarget,
			 string text,
			 int start,
			 int end,
			 SegmentOptions? options = null)
		{
			// For example, (10, -3) on a 6-character text clamps to (6, 0) and is then swapped to
			// (0, 6).
			start = Math.Clamp(start, 0, text.Length);
			end = Math.Clamp(end, 0, text.Length);

			if (end < start)
				(start, end) = (end, start);

			// Strict comparisons exclude a token that only touches the range at an edge.
			var tokens = Tokenize(langTarget, text, options)
				.Where(t => t.End > start && t.Start < end)
				.ToList();

			// With no overlapping token, the raw clamped slice is returned as the selection.
			if (tokens.Count == 0)
			{
				return new SegmentSelection(
					Text: text.Substring(start, end - start),
					Start: start,
					End: end,
					TokensInside: Array.Empty<SegmentToken>());
			}

			// The selection grows to the outer token edges: range 1–3 over tokens 0–2 and 2–4
			// becomes 0–4.
			var resolvedStart = tokens.Min(x => x.Start);
			var resolvedEnd = tokens.Max(x => x.End);

			return new SegmentSelection(
				Text: text.Substring(resolvedStart, resolvedEnd - resolvedStart),
				Start: resolvedStart,
				End: resolvedEnd,
				TokensInside: tokens);
		}

		private static bool IsChineseWord(string text)
		{
			// One ideograph is enough, so a mixed piece such as "3个" counts as a word.
			return text.Any(c => c >= '\u4E00' && c <= '\u9FFF');
		}
	}
}

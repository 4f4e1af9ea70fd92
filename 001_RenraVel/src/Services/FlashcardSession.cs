/*
 * Walks a list of learning items one at a time and turns each into a FlashcardDto for display.
 * Next advances a cursor that selects the item. Go reads the item's LessonItem and optional Word
 * source and, for sentence targets, builds both a ruby reading version and a grade-masked version.
 * It fills the optional fields only when the template's prompt or answer masks ask for them. Stop
 * rewinds the cursor to the start.
 */
using Zalrator.Application.Reading;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using RenraVel.Helpers;
using RenraVel.Models;
using System.Net;
using System.Text;

namespace RenraVel.Services
{
    public class FlashcardSession
    {
        public FlashcardTemplate Template { get; }

        private readonly List<LearningItem> _items;
        private int _index;
        private Dictionary<string, int> _gradeMaps;
        private readonly IWordSegmenter _segmenter;

        /// <summary>
        /// grades maps lexeme keys to grade values; when it is null or empty, masking is skipped.
        /// </summary>
        public FlashcardSession(FlashcardTemplate template, List<LearningItem> items, IWordSegmenter segmenter, Dictionary<string, int> grades)
        {
            Template = template;
            _items = items;
            _segmenter = segmenter;
            _gradeMaps = grades;
        }
        public int Number => _index;
        public bool HasNext => _index < _items.Count;
        /// <summary>
        /// Returns the card at the cursor and then advances. Past the end it returns null, but the
        /// cursor still moves on.
        /// </summary>
        public FlashcardDto? Next()
        {
            var fc = Go(_index);
            _index += 1;
            return fc;
        }
        private FlashcardDto? Go(int index)
        {
            //Encode
            string Enc(string? y) => WebUtility.HtmlEncode(y ?? "");

            // The bound check reads the field rather than the index argument; both callers pass
            // _index, so the two agree.
            if (_index >= _items.Count) return null;

            // SourceEntity is cast directly to LessonItem, which throws if it holds another type.
            // A missing Word source falls back to an empty Word, so POS, IPA and Definition read
            // as its defaults.
            LessonItem? item = (LessonItem?)_items[index].SourceEntity;
            Word? basicEntity = item?.SourceEntity as Word ?? new Word { };
            //Reading & Mask
            string targetReading = Enc(item.Target);
            string targetMask = Enc(item.Target);
            if (item.ItemType == LessonItemType.Sentence
                && Helpers.AppSettings.MaskByGradeEnabled
                && _gradeMaps is not null
                && _gradeMaps.Count > 0)
            {
                var pos = 0;
                StringBuilder sb = new();
                // sb builds the reading version with ruby annotations, and sbMask builds the
                // masked version; both get the same encoded gaps and tail.
                StringBuilder sbMask = new();
                var target = item.Target;
                foreach (var t in _segmenter.Tokenize(AppSettings.LangTarget, item.Target ?? "").OrderBy(x => x.Start))
                {
                    if (t.Start < pos) continue;

                    if (t.Start > pos) {
                        var gap = Enc(target[pos .. t.Start]);
                        sb.Append(gap);
                        sbMask.Append(gap);
                    }
                        
                    var safe = t.Text;
                    var reading = t.Reading ?? "";
                    // Ruby is added only to word tokens that carry a non-blank reading.
                    bool willRuby = !string.IsNullOrWhiteSpace(reading) && t.Kind == SegmentTokenKind.Word;
                    var htmlSafe =  willRuby ? $"<ruby>{Enc(safe)}<rt>{Enc(reading)}</rt></ruby>" : Enc(safe);

                    if(t.Kind != SegmentTokenKind.Word || string.IsNullOrWhiteSpace(t.LexemeKey))
                    {
                        sb.Append(Enc(t.Text));
                        sbMask.Append(Enc(t.Text));
                    }
                    else
                    {
                        var text = t.Text;
                        // This is a substring test against the comma list; when it matches, each
                        // hidden character becomes two underscores.
                        bool isJaZh = "zh-TW,zh-CN,ja,ko".Contains(AppSettings.LangTarget);
                        // Example: "hello" in a non-matching language gives "h____" or "_____". A
                        // two-character word in a matching language gives its first character plus
                        // "__", or "____".
                        string maskInH = new string('_', (text.Length - 1) * (isJaZh ? 2 : 1));
                        int grade = (t.LexemeKey is not null && _gradeMaps is not null && _gradeMaps.TryGetValue(t.LexemeKey, out var g)) ? g : 0; // 0:未知/Again；1..4
                        string firstWord = AppSettings.MaskBlankShowFirstLetter ? text[0].ToString() : new string('_', (isJaZh ? 2 : 1));

                        // Unlike FlashcardService, every enabled grade from 1 to 4 gets the same
                        // first-slot-plus-mask form, and grade 0 stays unmasked.
                        if (AppSettings.MaskAgain && grade == 1)
                        {
                            text = firstWord + maskInH;
                        }
                        else if (AppSettings.MaskHard && grade == 2)
                        {
                            text = firstWord + maskInH;
                        }
                        else if (AppSettings.MaskGood && grade == 3)
                        {
                            text = firstWord + maskInH;
                        }
                        else if (AppSettings.MaskEasy && grade == 4)
                        {
                            text = firstWord + maskInH;
                        }

                        sb.Append(htmlSafe);
                        // A masked word loses its ruby in the masked version, while the reading
                        // version always keeps it.
                        bool hasMasked = text.Contains("_");
                        
                        if (willRuby && !hasMasked)
                        {
                            // 未遮罩 → 保留 <ruby>
                            sbMask.Append(htmlSafe);
                        }
                        else
                        {
                            // 已遮罩 → 用遮罩後的 text
                            sbMask.Append(Enc(text));
                        }

                    }
                    pos = t.End;
                }
                if (pos < target.Length) { sb.Append(Enc(target[pos..])); sbMask.Append(Enc(target[pos..])); }

                targetReading = sb.ToString();
                targetMask = sbMask.ToString();
            }

            // Optional fields are set only when FlashcardElementHelper.Has finds the flag in the
            // combined prompt and answer masks; otherwise they are null.
            var card = new FlashcardDto()
            {
                LearningItemUid = _items[index].LearningItemUid,
                LessonUid = item.LessonUid,
                ItemType = item.ItemType,
                Target = item.Target,
                TargetReading = targetReading,
                TargetMask = targetMask,
                AudioPath = item.AudioPath,
                POS = FlashcardElementHelper.Has(Template.PromptMask | Template.AnswerMask, FlashcardElement.POS) ? basicEntity?.PartOfSpeech : null,
                IPA = FlashcardElementHelper.Has(Template.PromptMask | Template.AnswerMask, FlashcardElement.IPA) ? basicEntity?.IPA : null,
                Native = FlashcardElementHelper.Has(Template.PromptMask | Template.AnswerMask, FlashcardElement.Native) ? item.Native : null,
                ImagePath = FlashcardElementHelper.Has(Template.PromptMask | Template.AnswerMask, FlashcardElement.Image) ? item.ImagePath : null,
                Example = FlashcardElementHelper.Has(Template.PromptMask | Template.AnswerMask, FlashcardElement.Example) ? item?.Sentence?.Target : null,
                Definition = FlashcardElementHelper.Has(Template.PromptMask | Template.AnswerMask, FlashcardElement.Definition) ? basicEntity?.Definition : null
            };

            return card;
        }
        /// <summary>
        /// Resets the cursor to 0 and returns the first card without advancing, so the next call to
        /// Next returns that same card again.
        /// </summary>
        public FlashcardDto? Stop()
        {
            this._index = 0;
            return Go(this._index);
        }

        /// <summary>
        /// True when mask shares any bit with flag.
        /// </summary>
        private static bool Has(FlashcardElement mask, FlashcardElement flag) => (mask & flag) != 0;
        private static string ResolveImage(bool needImage, LessonItem item) => "";
    }
}

/*
 * Turns flashcard entries into a shuffled, capped review queue of HTML cards and sends review
 * grades to the local SRS store. BuildQueueAsync expands each entry into prompt/answer directions
 * through BuildExpandedCards and renders each direction through the local BuildModel, which uses
 * ComposeFront and ComposeBack. It then sorts the cards into due and new by their stored SRS
 * state. Sentence fronts can have words blanked according to the lexeme grades in gradeMaps and
 * the app's mask settings.
 */
using Zalrator.Application.Reading;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using System.Net;
using System.Text;

namespace RenraVel.Services
{
    public class FlashcardService : IFlashcardService
    {
        private ISrsStateLocalService _srsSvc;
        private IWordSegmenter _segmenter;

        public FlashcardService(ISrsStateLocalService srsService, IWordSegmenter segmenter)
        {
            _srsSvc = srsService;
            _segmenter = segmenter;
        }

        public async Task<IReadOnlyList<FlashcardModel>> BuildQueueAsync(
            FlashcardQueueRequest req,
            Dictionary<string, int> gradeMaps,
            CancellationToken ct = default)
        {
            var now = req.Now ?? DateTime.UtcNow;
            var userId = req.UserId;
            var cardsPerItem = 3;

            var dueCards = new List<FlashcardModel>();
            var newCards = new List<FlashcardModel>();

            // 先把「一筆字卡 → 最多 3 張卡」攤平出來
            foreach (var entry in req.Entries)
            {
                var expanded = BuildExpandedCards(entry, cardsPerItem);

                // BuildExpandedCards yields (prompt, answer, entry), so the tuple is reordered to
                // match BuildModel's (entry, prompt, answer) parameters.
                var models = expanded.Select(x => BuildModel(x.Item3, x.Item1, x.Item2))
                    .ToList();

                // 依 SRS 狀態分流
                foreach (var card in models)
                {
                    ct.ThrowIfCancellationRequested();
                    // The state is looked up by card.EntryId under the "LearningItem" source type,
                    // with one awaited call per card.
                    var st = await _srsSvc.GetAsync(userId, "LearningItem", card.EntryId, ct);
                    if (st is null)
                    {
                        newCards.Add(card);
                    }
                    else if (st.DueAt is DateTime dt && dt <= now)
                    {
                        // Cards that have a state but a null or future DueAt are dropped from the
                        // queue.
                        dueCards.Add(card);
                    }
                }
            }

            // 隨機化（最簡單：洗牌）
            var rnd = Random.Shared;
            // Each list is shuffled before capping, so which cards survive the limits is random.
            Shuffle(dueCards, rnd);
            Shuffle(newCards, rnd);

            // 依上限取數
            var final = dueCards.Take(req.MaxReview)
                .Concat(newCards.Take(req.MaxNew))
                .ToList();

            // Due cards come first: with MaxReview 5 and MaxNew 2, 8 due and 10 new cards give 5
            // random due cards followed by 2 random new ones.
            return final;


            // 小卡生成（正/反），重點是給 WebView 的 HTML
            FlashcardModel BuildModel(FlashcardEntry entry,
                                      FlashcardElement promptMask,
                                      FlashcardElement answerMask)
            {
                var cardId = SrsKey.BuildId(entry.Id, promptMask, answerMask);
                var front = ComposeFront(entry, promptMask, gradeMaps);
                var back = ComposeBack(entry, answerMask);
                return new FlashcardModel(cardId, entry, front, back, promptMask, answerMask);
            }
        }

        public Task<SrsState> SubmitReviewAsync(string userId, string entryId, FsrsGrade grade, string? lexemeKey, CancellationToken ct = default)
        {
            // Reviews are stamped with the current UTC time and stored under the same
            // "LearningItem" source type that BuildQueueAsync reads.
            return _srsSvc.ApplyReviewAsync(userId, "LearningItem", entryId, grade, DateTime.UtcNow, lexemeKey, ct);
        }

        /// <summary>
        /// Masking applies only to sentence items, with the setting on and a non-empty gradeMaps;
        /// otherwise the raw target text is used.
        /// </summary>
        string ComposeFront(FlashcardEntry e, FlashcardElement p, Dictionary<string, int> gradeMaps, DateTime? lastReviewedAt = null)
        {
            string info = e.Target;
            if (e.ItemType == LessonItemType.Sentence
                && Helpers.AppSettings.MaskByGradeEnabled
                && gradeMaps is not null
                && gradeMaps.Count > 0)
            {
                var target = e.Target;
                var pos = 0;
                var sb = new StringBuilder();
                foreach (var t in _segmenter.Tokenize(Helpers.AppSettings.LangTarget, target ?? "").OrderBy(x => x.Start))
                {
                    // Tokens are sorted by Start, and any token that begins before the end of the
                    // last emitted one is skipped, so overlapping segments are not written twice.
                    if (t.Start < pos) continue;

                    if (t.Start > pos) {
                        var gap = target[pos .. t.Start];
                        sb.Append(gap);
                    }

                    // Non-word tokens and words without a lexeme key are copied unmasked.
                    if (t.Kind != SegmentTokenKind.Word || string.IsNullOrWhiteSpace(t.LexemeKey))
                    {
                        sb.Append(t.Text);
                    }
                    else
                    {
                        var text = t.Text;

                        // The mask is one underscore shorter than the word. Grades 1 and 2 keep
                        // the first character, so "hello" becomes "h____", while grades 3 and 4
                        // give only "____". Grade 0, a missing key, or a disabled setting leaves
                        // the word intact.
                        string maskInH = new string('_', text.Length - 1);
                        int grade = (t.LexemeKey is not null && gradeMaps is not null && gradeMaps.TryGetValue(t.LexemeKey, out var g)) ? g : 0; // 0:未知/Again；1..4
                        if (Helpers.AppSettings.MaskAgain && grade == 1)
                        {
                            text = text[0] + maskInH;
                        }
                        else if (Helpers.AppSettings.MaskHard && grade == 2)
                        {
                            text = text[0] + maskInH;
                        }
                        else if (Helpers.AppSettings.MaskGood && grade == 3)
                        {
                            text = maskInH;
                        }
                        else if (Helpers.AppSettings.MaskEasy && grade == 4)
                        {
                            text = maskInH;
                        }

                        sb.Append(text);
                    }

                    pos = t.End;
                }

                // Text after the last token is appended so the sentence is not cut short.
                if (pos < target.Length) { sb.Append(target[pos..]); }

                info = sb.ToString();
            }

            // The masked text is HTML-encoded only here, as a whole.
            var html = new StringBuilder("<div class=\"fc-front\">");
            if (p.HasFlag(FlashcardElement.Target))
                html.Append($"<div class=\"target\">{WebUtility.HtmlEncode(info)}</div>");
            if (p.HasFlag(FlashcardElement.Native))
                html.Append($"<div class=\"native\">{WebUtility.HtmlEncode(e.Native)}</div>");
            if (p.HasFlag(FlashcardElement.Audio) && !string.IsNullOrEmpty(e.AudioPath))
                html.Append($"<audio src=\"{WebUtility.HtmlEncode(e.AudioPath)}\" controls preload=\"metadata\"></audio>");
            if (p.HasFlag(FlashcardElement.Image) && !string.IsNullOrEmpty(e.ImagePath))
                html.Append($"<img src=\"{WebUtility.HtmlEncode(e.ImagePath)}\"/>");
            html.Append("</div>");
            return html.ToString();
        }
        /// <summary>
        /// The back renders only the Target and Native flags, unmasked; Audio or other flags in the
        /// answer mask add nothing.
        /// </summary>
        private static string ComposeBack(FlashcardEntry e, FlashcardElement a)
        {
            var html = new StringBuilder("<div class=\"fc-back\">");
            if (a.HasFlag(FlashcardElement.Target))
                html.Append($"<div class=\"target\">{WebUtility.HtmlEncode(e.Target)}</div>");
            if (a.HasFlag(FlashcardElement.Native))
                html.Append($"<div class=\"native\">{WebUtility.HtmlEncode(e.Native)}</div>");
            html.Append("</div>");
            return html.ToString();
        }

        /// <summary>
        /// Yields directions in a fixed order: Target prompt, then Native prompt, then Audio
        /// prompt. The first is always yielded, so a count of 0 or less still gives one card, 2
        /// gives two, and 3 or more gives three.
        /// </summary>
        internal static IEnumerable<(FlashcardElement, FlashcardElement, FlashcardEntry)>
                BuildExpandedCards(FlashcardEntry e, int count)
        {
            (FlashcardElement, FlashcardElement) front =
                (FlashcardElement.Target, FlashcardElement.Native | FlashcardElement.Target | FlashcardElement.Audio);
            (FlashcardElement, FlashcardElement) n2t =
                (FlashcardElement.Native, FlashcardElement.Target | FlashcardElement.Audio);
            (FlashcardElement, FlashcardElement) a2nt =
                (FlashcardElement.Audio, FlashcardElement.Native | FlashcardElement.Target);

            // 1️；⃣ Target → Native + Audio
            yield return (front.Item1, front.Item2, e);
            if (count >= 2)
                // 2️；⃣ Native → Target + Audio
                yield return (n2t.Item1, n2t.Item2, e);
            if (count >= 3)
                // 3️；⃣ Audio → Target + Native
                yield return (a2nt.Item1, a2nt.Item2, e);
        }

        /// <summary>
        /// Fisher–Yates shuffle in place: walking from the end, each position swaps with a random
        /// index from 0 to i inclusive. Lists of 0 or 1 items are left unchanged.
        /// </summary>
        internal static void Shuffle<T>(IList<T> list, Random rng)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = rng.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}

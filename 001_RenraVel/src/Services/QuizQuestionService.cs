/*
 * Builds multiple-choice quiz questions in two ways: grammar questions taken from prepared
 * GrammarGroup tests, and vocabulary questions made from LessonItem pairs by drawing three wrong
 * answers from the other items' meanings or targets. Every builder except the book-based
 * GenerateAsync shuffles the options, then moves the correct one to the position
 * PickLeastUsedIndex picks from a per-call int[4] tally, so correct answers spread over positions
 * within one batch. The grammar path and GenerateVocabTestsAsync save each question through the
 * repository as they go. Both GenerateAsync overloads return questions without saving them. Bank
 * lookup and copying to a session go straight to the repository.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using RenraVel.Helpers;
using Zalrator.Domain.Entities;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Interfaces;
using static RenraVel.Helpers.Common;
using static RenraVel.Models.UserSession;

namespace RenraVel.Services
{
    public class QuizQuestionService : IQuizQuestionService
    {
        /// <summary>
        /// Receives every upsert, bank query and session copy; nothing in this class caches what it
        /// returns.
        /// </summary>
        private readonly IQuizRepository _repo;         
        /// <summary>
        /// Used only by the book-based GenerateAsync to load candidate items.
        /// </summary>
        private readonly ILearningItemLocalService _learningItemService;
        public QuizQuestionService(IQuizRepository repo, ILearningItemLocalService learningItemService)
        {
            _repo = repo;
            _learningItemService = learningItemService;
        }

        // ========== GRAMMAR ==========

        // Giữ hàm cũ để tương thích
        public async Task<List<QuizQuestion>> PublishGrammarTestsAsync(
            IEnumerable<GrammarGroup> groups, string sessionUid, CancellationToken ct = default)
        {
            // Forwards the literal lessonUid "unknown", which then lands in the lesson field of
            // every question's TagsJson.
            return await PublishGrammarTestsAsync(groups, "unknown", sessionUid, ct);
        }

        // Tạo & publish quiz từ đáp án
        public async Task<List<QuizQuestion>> PublishGrammarTestsAsync(
            IEnumerable<GrammarGroup> groups, string lessonUid, string? sessionUid = null, CancellationToken ct = default)
        {
            var qlist = new List<QuizQuestion>();
            // One tally serves every group in the call, so position balancing spans the whole
            // batch rather than restarting per group.
            var correctCounts = new int[4]; // đang giả định 4 lựa chọn mỗi câu, theo mặc định.
            foreach (var g in groups)
            {
                // Groups with a null or empty Tests list add nothing and raise no error.
                if (g.Tests == null || g.Tests.Count == 0) continue;
                // For each test, a non-blank StemHtml is sanitized and kept as markup; otherwise
                // the plain Stem, with null treated as empty, is HTML-encoded.
                foreach (var t in g.Tests)
                {
                    // Stem
                    var stemHtml = string.IsNullOrWhiteSpace(t.StemHtml)
                        ? WebUtility.HtmlEncode(t.Stem ?? "")
                        : NoteContentHelper.SanitizeHtml(t.StemHtml);


                    var grammarId = g.TopicKey;
                    // A null TopicKey is split as the text "unknown"; the three parts become badge
                    // tags next to the raw key and the lesson uid.
                    var (lang, level, topic) = Split(grammarId ?? "unknown");


                    // Serialized with these property names (grammar, level, topic, lang, lesson),
                    // which is the JSON shape stored in TagsJson.
                    var tags = new
                    {
                        grammar = grammarId,
                        level,
                        topic,
                        lang,
                        lesson = lessonUid
                    };


                    // OriginId joins group and test ids with a colon, e.g. group "G1" and question
                    // "3" give "G1:3". CorrectIndex here is the pre-shuffle value and is
                    // overwritten below. The options built next mark as correct the one whose
                    // original position equals t.CorrectIndex; a non-blank Html is kept as given,
                    // else Text is encoded.
                    var q = new QuizQuestion
                    {
                        QuestionUid = Guid.NewGuid().ToString(),
                        SessionUid = sessionUid,                 // <<< lưu badge
                        Type = "Grammar",
                        SourceTable = "GrammarGroup",
                        SourceId = g.GroupId,
                        Origin = "Grammar",
                        OriginId = g.GroupId + ":" + t.QuestionId,
                        StemHtml = stemHtml,
                        CorrectIndex = t.CorrectIndex,
                        ExplanationHtml = string.IsNullOrWhiteSpace(t.Explanation) ? null : WebUtility.HtmlEncode(t.Explanation),
                        Difficulty = g.Level,
                        TagsJson = JsonSerializer.Serialize(tags),    // <<< lưu badge
                        SentenceItemUid = t.SentenceItemUid,                        
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    // Options
                    var opts = t.Options.Select((op, idx) => new QuizOption
                    {
                        OptionUid = Guid.NewGuid().ToString(),
                        Index = idx,
                        ContentHtml = string.IsNullOrWhiteSpace(op.Html)
                            ? WebUtility.HtmlEncode(op.Text ?? string.Empty)
                            : op.Html,
                        AudioPath = op.AudioPath,
                        ImagePath = op.ImagePath,
                        IsCorrect = idx == t.CorrectIndex
                    }).ToList();

                    // 1) Xáo 4 đáp án
                    OptionShuffleUtil.ShuffleInPlace(opts);

                    // 2) Gán lại Index & lấy CorrectIndex = sau xáo
                    var newCorrect = OptionShuffleUtil.ReindexOptionsAndGetCorrect(opts);

                    // 3) Phân phối đáp án đúng (ưu tiên vị trí ít dùng)
                    var preferred = OptionShuffleUtil.PickLeastUsedIndex(correctCounts);
                    // The correct option is moved only when the shuffle left it off the preferred
                    // slot. The list is then reindexed again so that Index values and newCorrect
                    // follow the new order.
                    if (newCorrect != preferred)
                    {
                        OptionShuffleUtil.EnsureCorrectAtIndex(opts, newCorrect, preferred);
                        newCorrect = OptionShuffleUtil.ReindexOptionsAndGetCorrect(opts);
                    }
                    // The tally has four slots, so this index has to land in 0..3. Example: three
                    // questions ending at positions 0, 2, 0 leave counts {2,0,1,0}.
                    correctCounts[newCorrect]++;

                    // 4) Cập nhật Question
                    q.CorrectIndex = newCorrect;                

                    // set navigation
                    q.Options = opts;

                    // Each question is written with its final shuffled options as soon as it is
                    // built, so an exception mid-batch leaves earlier questions saved while the
                    // method returns nothing.
                    await _repo.UpsertQuestionAsync(q, opts, ct);
                    qlist.Add(q);
                }
            }
            return qlist;
        }

        // ========== VOCAB (tự sinh) ==========

        // Sinh bài vocab trắc nghiệm từ các LessonItem trong một session
        public async Task<List<QuizQuestion>> GenerateVocabTestsAsync(
            List<LearningItem> items, string langNative, string? sessionUid = null, CancellationToken ct = default)
        {
            var qlist = new List<QuizQuestion>();
            // Empty input returns a fresh empty list before any pool work.
            if (items.Count == 0) return new List<QuizQuestion>();

            // Sưu tập tạm đáp án “native” để làm distractor
            var pool = items.Select(i =>
                                {
                                    // Non-LessonItem sources yield an empty string, which the
                                    // blank filter drops. Meanings are turned into plain text and
                                    // whitespace-collapsed, then deduplicated ignoring case, so
                                    // "Dog" and "dog " count once.
                                    var li = i.SourceEntity as LessonItem;
                                    return li == null ? "" : Normalize(HtmlHelper.ToPlain(li.Native));
                                })
                                .Where(s => !string.IsNullOrWhiteSpace(s))
                                .Distinct(StringComparer.OrdinalIgnoreCase)
                                .ToList();

            var correctCounts = new int[4];            // đếm số lần mỗi vị trí (0..3) là đáp án đúng

            foreach (var item in items)
            {
                // As in the pool above, an item whose source is not a LessonItem is passed over.
                if (item.SourceEntity is not LessonItem li) continue;
                // The correct answer goes through the same plain-text and whitespace normalization
                // as the pool, so PickDistractors can exclude it with a case-insensitive match.
                var s = Normalize(HtmlHelper.ToPlain((item.SourceEntity as LessonItem)?.Native ?? ""));
                var distractors = PickDistractors(pool, s, 3);

                // Three distractors need three other distinct meanings, so a batch with fewer than
                // four distinct meanings produces no questions at all.
                if (distractors.Count < 3)
                    continue;

                // Build 4 options: 1 đúng + 3 sai
                var opts = new List<QuizOption>()
                {
                    new QuizOption { OptionUid = Guid.NewGuid().ToString(), ContentHtml = WebUtility.HtmlEncode(s),  IsCorrect = true  },
                    new QuizOption { OptionUid = Guid.NewGuid().ToString(), ContentHtml = WebUtility.HtmlEncode(distractors[0]), IsCorrect = false },
                    new QuizOption { OptionUid = Guid.NewGuid().ToString(), ContentHtml = WebUtility.HtmlEncode(distractors[1]), IsCorrect = false },
                    new QuizOption { OptionUid = Guid.NewGuid().ToString(), ContentHtml = WebUtility.HtmlEncode(distractors[2]), IsCorrect = false },
                };

                // 1) Xáo 4 đáp án
                OptionShuffleUtil.ShuffleInPlace(opts);

                // 2) Đánh lại Index & lấy CorrectIndex sau xáo
                var newCorrect = OptionShuffleUtil.ReindexOptionsAndGetCorrect(opts);

                // 3) Phân phối đáp án đúng (ưu tiên vị trí ít dùng)
                var preferred = OptionShuffleUtil.PickLeastUsedIndex(correctCounts);
                // Index is not set when these options are created; the reindex call after the
                // shuffle assigns positions. The same move-then-reindex balancing as the grammar
                // path follows.
                if (newCorrect != preferred)
                {
                    OptionShuffleUtil.EnsureCorrectAtIndex(opts, newCorrect, preferred);
                    newCorrect = OptionShuffleUtil.ReindexOptionsAndGetCorrect(opts);
                }

                // 4) Cập nhật bảng đếm
                correctCounts[newCorrect]++;

                // The stem is the encoded Target while the options hold encoded normalized Native
                // text, so the question asks for the meaning of the target word.
                var q = new QuizQuestion
                {
                    QuestionUid = Guid.NewGuid().ToString(),
                    SessionUid = sessionUid,                          
                    Type = "Vocab",
                    SourceTable = "LearningItem",
                    SourceId = item.LearningItemUid,
                    Origin = "VocabAuto",
                    OriginId = li.LessonItemUid,
                    StemHtml = HtmlHelper.Encode(li.Target),
                    CorrectIndex = newCorrect,                     
                    Options = opts,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow
                };

                // Saved one question at a time, as in the grammar path.
                await _repo.UpsertQuestionAsync(q, opts, ct);
                qlist.Add(q);
            }
            return qlist;
        }

        /// <summary>
        /// Collapses every whitespace run, newlines and tabs included, into one space and trims the
        /// ends, so "  big\n  dog " becomes "big dog".
        /// </summary>
        private static string Normalize(string s)
            => Regex.Replace(s, @"\s+", " ").Trim();

        // Chọn ngẫu nhiên distractors sao cho khác đáp án đúng
        private static List<string> PickDistractors(List<string> pool, string exclude, int count )
        {
            // Filters into a new list, so the shuffle never reorders the shared pool; the
            // comparison ignores case, matching how the pool was deduplicated.
            var candidates = pool.Where(p => !p.Equals(exclude, StringComparison.OrdinalIgnoreCase)).ToList();
            OptionShuffleUtil.ShuffleInPlace(candidates);
            // Returns fewer than count strings when too few candidates remain; callers check the
            // count.
            return candidates.Take(count).ToList();
        }

        // Lấy N nghĩa (native) khác với nghĩa đúng để dùng làm distractor
        private static Task<List<string>> GetDistractorNativesAsync(
            List<LearningItem> items,
            string? excludeNative = null,
            int needed = 3,
            CancellationToken ct = default)
        {
            // This local Normalize also converts HTML to plain text, unlike the class-level one,
            // and shadows it inside this method. The blank check below runs on the raw Native
            // before this conversion.
            static string Normalize(string s)
                => Regex.Replace(HtmlHelper.ToPlain(s), @"\s+", " ").Trim();
            // Lấy danh sách từ LessonItem trong các item
            var pool = items
                .Select(i => (i.SourceEntity as LessonItem)?.Native ?? "")
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(Normalize)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Where(s => string.IsNullOrWhiteSpace(excludeNative) || !s.Equals(Normalize(excludeNative), StringComparison.OrdinalIgnoreCase))
                .ToList();

            // Shuffling the freshly built list gives a random pick. Math.Min caps the take, so a
            // small pool returns all it has and the caller rejects fewer than three.
            OptionShuffleUtil.ShuffleInPlace(pool);
            var take = Math.Min(needed, pool.Count);
            // The work is synchronous; the result is wrapped in a completed Task.
            return Task.FromResult(pool.Take(take).ToList());
        }

        // Lấy các câu hỏi Grammar thuộc một LessonId từ BANK
        public async Task<List<QuizQuestion>> GetBankGrammarQuestionsForLessonAsync(string lessonUid, CancellationToken ct = default)
        {
            // Passes straight to the repository with no filtering here.
            var list = await _repo.GetBankGrammarQuestionsForLessonAsync(lessonUid, ct);
            return list;
        }

        // Copy câu hỏi (đã query trước đó) vào một StudySession mới
        public async Task CopyQuestionsToSessionAsync(IEnumerable<QuizQuestion> bankQuestions, string targetSessionUid, CancellationToken ct = default)
        {
            // The questions are handed over as given; how they are copied and tied to
            // targetSessionUid is left to the repository.
            await _repo.CopyQuestionsToSessionAsync(bankQuestions, targetSessionUid, ct);
        }

        public async Task<IEnumerable<QuizQuestion>> GenerateAsync(string lbUid, string langNative, CancellationToken ct = default)
        {
            var qlist = new List<QuizQuestion>();
            var items = await _learningItemService.GetListByUserBookAsync(lbUid, langNative, ct);

            // Fewer than 10 items yields an empty result, even when there would be enough distinct
            // meanings for distractors.
            if (items.Count < 10) return qlist;

            foreach (var item in items)
            {
                // Items already flagged HasQuiz are skipped, so only items without a quiz get
                // questions.
                if (item.HasQuiz) continue;
                if (item.SourceEntity is not LessonItem li) continue;

                // The exclusion normalizes the raw Native the same way as the pool entries.
                var distractors = await GetDistractorNativesAsync(items, li.Native, needed: 3, ct);
                if (distractors.Count < 3) continue;

                // Xáo ngẫu nhiên
                var opts = new List<(string Text, bool IsCorrect)>
                {
                    (li.Native, true)
                };
                // The correct option keeps the raw Native text, while the distractors are
                // normalized plain text.
                opts.AddRange(distractors.Select(d => (d, false)));
                var rng = Random.Shared;
                // Random.Shared sort keys give a random order, and Index comes from the position
                // after ordering, so this path has no reindex step and no position balancing.
                var choices = opts.OrderBy(_ => rng.Next()).Select((op, idx) => new QuizOption
                {
                    OptionUid = Guid.NewGuid().ToString(),
                    Index = idx,
                    ContentHtml = HtmlHelper.Encode(op.Text),
                    IsCorrect = op.IsCorrect
                }).ToList();

                // The first tuple is the only one marked correct, so FindIndex always finds it.
                var correctIndex = choices.FindIndex(o => o.IsCorrect);

                // No SessionUid is set and the question is not saved; the caller gets it as built.
                var q = new QuizQuestion
                {
                    QuestionUid = Guid.NewGuid().ToString(),
                    Type = "Vocab",
                    SourceTable = "LearningItem",
                    SourceId = item.LearningItemUid,
                    Origin = "VocabAuto",
                    OriginId = li.LessonItemUid,
                    StemHtml = HtmlHelper.Encode(li.Target),
                    CorrectIndex = correctIndex,
                    Options = choices,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow
                };

                qlist.Add(q);
            }

            return qlist;
        }

        // Overload nhận vào danh sách LearningItemUid (li) thay vì toàn bộ items
        public async Task<IEnumerable<QuizQuestion>> GenerateAsync(
           IEnumerable<string> liUids,
           IEnumerable<LearningItem> itemPool,
           string langNative,
           CancellationToken ct = default)
        {
            var qlist = new List<QuizQuestion>();
            // Shared by both question directions, so T2N and N2T answers are balanced together.
            var correctCounts = new int[4];

            // Chuẩn bị pool 1 lần
            var allPairs = itemPool
                .Select(i => new
                {
                    Li = i.LearningItemUid,
                    Target = (i.SourceEntity as LessonItem)?.Target ?? "",
                    Native = (i.SourceEntity as LessonItem)?.Native ?? ""
                  })                
                .Where(x => !string.IsNullOrWhiteSpace(x.Target) && !string.IsNullOrWhiteSpace(x.Native))
                .DistinctBy(x => x.Li)
                .ToList();

            // allPairs keeps items whose LessonItem has both a non-blank Target and Native, first
            // occurrence per LearningItemUid. Repeated uids are deduplicated so each one gets its
            // questions once.
            foreach (var li in liUids.Distinct())
            {
                var me = allPairs.FirstOrDefault(p => p.Li == li);
                // Uids missing from itemPool, or whose item lacks a LessonItem with both texts,
                // produce nothing.
                if (me is null) continue;

                // distractors: khác đáp án đúng
                var distractorsNative = allPairs.Where(p => p.Native != me.Native).Select(p => p.Native).Distinct().ToList();
                // Unlike the other vocab paths, this comparison is exact and case-sensitive, so
                // "Dog" can be offered as a distractor for "dog".
                OptionShuffleUtil.ShuffleInPlace(distractorsNative);
                var opts = new List<(string Text, bool IsCorrect)> { (me.Native, true) };
                opts.AddRange(distractorsNative.Take(3).Select(x => (x, false)));

                // With fewer than three other distinct meanings the uid is skipped entirely,
                // including its reverse-direction question.
                if (opts.Count < 4) continue;

                // Index is left for the reindex call below.
                var choices = opts.Select(o => new QuizOption { OptionUid = Guid.NewGuid().ToString(), ContentHtml = HtmlHelper.Encode(o.Text), IsCorrect = o.IsCorrect }).ToList();

                // 1) shuffle ngẫu nhiên (dùng util của bạn)
                OptionShuffleUtil.ShuffleInPlace(choices);

                // 2) đánh lại Index & lấy CorrectIndex hiện tại
                var newCorrect = OptionShuffleUtil.ReindexOptionsAndGetCorrect(choices);

                // 3) phân phối đáp án đúng: ưu tiên vị trí ít xuất hiện
                var preferred = OptionShuffleUtil.PickLeastUsedIndex(correctCounts);
                if (newCorrect != preferred)
                {
                    // Đưa đúng sang vị trí ưu tiên (tráo vị trí options phù hợp)
                    OptionShuffleUtil.EnsureCorrectAtIndex(choices, newCorrect, preferred);
                    // Sau khi tráo cần đánh lại + cập nhật correctCounts
                    newCorrect = OptionShuffleUtil.ReindexOptionsAndGetCorrect(choices);
                }

                // 4) Ghi nhận phân phối
                correctCounts[newCorrect]++;

                // Hướng 1: Target -> Native (đề)
                qlist.Add(new QuizQuestion
                {
                    QuestionUid = Guid.NewGuid().ToString(),
                    Type = "Vocab",
                    SourceTable = "LearningItem",
                    SourceId = li,
                    Origin = "VocabAuto",
                    OriginId = li + "|dir:T2N",
                    StemHtml = HtmlHelper.Encode(me.Target),
                    CorrectIndex = newCorrect,
                    Options = choices,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow
                });

                // Hướng 2: Native -> Target 
                var opts2 = new List<(string Text, bool IsCorrect)> { (me.Target, true) };
                // Distractors for the reverse direction come from the other items' Target texts,
                // again compared exactly.
                var distractorsTarget = allPairs.Where(p => p.Target != me.Target).Select(p => p.Target).Distinct().ToList();
                OptionShuffleUtil.ShuffleInPlace(distractorsTarget);
                opts2.AddRange(distractorsTarget.Take(3).Select(x => (x, false)));
                // The N2T question is added only when three other distinct targets exist, so one
                // uid yields one or two questions.
                if (opts2.Count >= 4)
                {
                    var choices2 = opts2.Select(o => new QuizOption { OptionUid = Guid.NewGuid().ToString(), ContentHtml = HtmlHelper.Encode(o.Text), IsCorrect = o.IsCorrect } ).ToList();

                    // xáo ngẫu nhiên 4 lựa chọn
                    OptionShuffleUtil.ShuffleInPlace(choices2);

                    // đánh lại Index & lấy CorrectIndex hiện tại
                    var newCorrect2 = OptionShuffleUtil.ReindexOptionsAndGetCorrect(choices2);

                    // ưu tiên phân phối đáp án đúng
                    var preferred2 = OptionShuffleUtil.PickLeastUsedIndex(correctCounts);
                    if (newCorrect2 != preferred2)
                    {
                        OptionShuffleUtil.EnsureCorrectAtIndex(choices2, newCorrect2, preferred2);
                        newCorrect2 = OptionShuffleUtil.ReindexOptionsAndGetCorrect(choices2);
                    }

                    // cập nhật counter
                    correctCounts[newCorrect2]++;

                    // The "|dir:T2N" and "|dir:N2T" suffixes keep the two questions of one uid
                    // apart in OriginId; neither is saved or given a SessionUid.
                    qlist.Add(new QuizQuestion
                    {
                        QuestionUid = Guid.NewGuid().ToString(),
                        Type = "Vocab",
                        SourceTable = "LearningItem",
                        SourceId = li,
                        Origin = "VocabAuto",
                        OriginId = li + "|dir:N2T",
                        StemHtml = HtmlHelper.Encode(me.Native),
                        CorrectIndex = newCorrect2,
                        Options = choices2,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    });
                }
            }

            return qlist;
        }
    }
}

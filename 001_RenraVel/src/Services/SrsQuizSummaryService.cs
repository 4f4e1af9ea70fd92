/*
 * Builds SRS quiz counts for one or more learning books. It loads the user's items for a book
 * using the native-language setting, turns each item into three flashcard directions, and fetches
 * the latest SRS state for every card id in one repository call. Each card is then sorted into
 * new, learning or due and tallied under its item. A book summary is the sum of its item
 * summaries, and several books are summed one book at a time.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Helpers;

namespace RenraVel.Services;

public class SrsQuizSummaryService : ISrsQuizSummaryService
{
    private readonly ILearningItemLocalService _learningItemService;
    private readonly IFlashcardService _flashcardService;
    private readonly ISrsStateRepository _srsRepo;

    public SrsQuizSummaryService(
        ILearningItemLocalService learningItemService,
        IFlashcardService flashcardService,
        ISrsStateRepository srsRepo)
    {
        _learningItemService = learningItemService;
        _flashcardService = flashcardService;
        _srsRepo = srsRepo;
    }

    /// <summary>
    /// Sums the per-item summaries, so ItemCount equals the number of distinct non-blank item uids;
    /// a book with no items gives an all-zero result.
    /// </summary>
    public async Task<SrsQuizSummaryDto> GetBookSummaryAsync(
        string userId,
        string learningBookUid,
        CancellationToken ct = default)
    {
        var itemSummaries = await GetItemSummariesAsync(userId, learningBookUid, ct);
        return Merge(itemSummaries.Values);
    }

    public async Task<Dictionary<string, SrsQuizSummaryDto>> GetBookSummariesAsync(
        string userId,
        IEnumerable<string> learningBookUids,
        CancellationToken ct = default)
    {
        var result = new Dictionary<string, SrsQuizSummaryDto>(StringComparer.Ordinal);

        // Blank uids are skipped and duplicates collapsed, so each book is computed once; books
        // are awaited one after another, not in parallel.
        foreach (var bookUid in learningBookUids.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct())
        {
            result[bookUid] = await GetBookSummaryAsync(userId, bookUid, ct);
        }

        return result;
    }

    public async Task<Dictionary<string, SrsQuizSummaryDto>> GetItemSummariesAsync(
        string userId,
        string learningBookUid,
        CancellationToken ct = default)
    {
        // Captured once so every card in this call is judged against the same instant.
        var now = DateTime.UtcNow;
        var code = AppSettings.LangNative;

        var items = await _learningItemService.GetListByUserBookAsync(
            learningBookUid,
            code,
            ct);

        // Items whose SourceEntity is not a LessonItem still become entries with empty text
        // fields; only Id is used when building card keys.
        var entries = items.Select(li => new FlashcardEntry(
            Id: li.LearningItemUid,
            ItemType: (LessonItemType)li.SourceType,
            LessonUid: (li.SourceEntity as LessonItem)?.LessonUid ?? "",
            Target: (li.SourceEntity as LessonItem)?.Target ?? "",
            Native: (li.SourceEntity as LessonItem)?.Native ?? "",
            TargetVoice: (li.SourceEntity as LessonItem)?.TargetVoice ?? "",
            AudioPath: (li.SourceEntity as LessonItem)?.AudioPath ?? "",
            ImagePath: (li.SourceEntity as LessonItem)?.ImagePath ?? ""
        )).ToList();

        // Each entry yields three cards, so 4 items give 12 card keys.
        var allCards = entries
            .SelectMany(BuildCardKeys)
            .ToList();

        // Distinct because two items with the same uid produce identical card ids.
        var allSourceIds = allCards
            .Select(x => x.SourceId)
            .Distinct()
            .ToList();

        // Cards with no stored state are absent from the returned map and later count as New.
        var srsMap = await _srsRepo.GetLatestMapBySourceIdsAsync(
            userId,
            "LearningItem",
            allSourceIds,
            ct);

        // One summary per distinct non-blank uid; items sharing a uid collapse into one entry that
        // still has ItemCount 1.
        var summaryMap = items
            .Where(x => !string.IsNullOrWhiteSpace(x.LearningItemUid))
            .GroupBy(x => x.LearningItemUid, StringComparer.Ordinal)
            .ToDictionary(
                g => g.Key,
                _ => new SrsQuizSummaryDto
                {
                    ItemCount = 1 // 固定 1，不要再 += g.Count()
                },
                StringComparer.Ordinal);



        // Cards from a blank uid have no summary and are skipped; a uid that appears twice in
        // items gets both items' cards, so its CardCount is 6.
        foreach (var card in allCards)
        {
            if (!summaryMap.TryGetValue(card.SourceRootId, out var summary))
                continue;

            summary.CardCount++;

            srsMap.TryGetValue(card.SourceId, out var srs);

            // Exactly one counter rises per card, so NewCards + LearningCards + ToReviewCards
            // always equals CardCount.
            switch (GetStatus(srs, now))
            {
                case SrsCardStatus.New:
                    summary.NewCards++;
                    break;
                case SrsCardStatus.Learning:
                    summary.LearningCards++;
                    break;
                case SrsCardStatus.ToReview:
                    summary.ToReviewCards++;
                    break;
            }
        }

        return summaryMap;
    }

    /// <summary>
    /// No state means New; a missing DueAt or one at or before now means ToReview; only a future
    /// DueAt means Learning. Example: DueAt one hour ago gives ToReview, one hour ahead gives
    /// Learning.
    /// </summary>
    private static SrsCardStatus GetStatus(SrsState? srs, DateTime now)
    {
        if (srs is null) return SrsCardStatus.New;
        if (srs.DueAt is null || srs.DueAt <= now) return SrsCardStatus.ToReview;
        return SrsCardStatus.Learning;
    }

    /// <summary>
    /// Field-by-field sum; empty input returns a zeroed DTO.
    /// </summary>
    private static SrsQuizSummaryDto Merge(IEnumerable<SrsQuizSummaryDto> summaries)
    {
        var result = new SrsQuizSummaryDto();

        foreach (var item in summaries)
        {
            result.ItemCount += item.ItemCount;
            result.CardCount += item.CardCount;
            result.NewCards += item.NewCards;
            result.LearningCards += item.LearningCards;
            result.ToReviewCards += item.ToReviewCards;
        }

        return result;
    }

    /// <summary>
    /// Three directions per item: audio prompts native plus target, native prompts target, target
    /// prompts native plus audio; SourceRootId ties each card back to its item for tallying.
    /// </summary>
    private static List<SrsCardKey> BuildCardKeys(FlashcardEntry entry)
    {
        var result = new List<SrsCardKey>();

        Add(FlashcardElement.Audio, FlashcardElement.Native | FlashcardElement.Target);
        Add(FlashcardElement.Native, FlashcardElement.Target);
        Add(FlashcardElement.Target, FlashcardElement.Native | FlashcardElement.Audio);
        return result;

        void Add(FlashcardElement prompt, FlashcardElement answer)
        {
            var id = SrsKey.BuildId(entry.Id, prompt, answer);
            result.Add(new SrsCardKey
            {
                SourceRootId = entry.Id,
                SourceId = id,
                PromptMask = prompt,
                AnswerMask = answer
            });
        }
    }
}

/// <summary>
/// Pairs a card's own SRS id with the item it came from and its prompt and answer masks.
/// </summary>
public class SrsCardKey
{
    public string SourceRootId { get; set; } = "";
    public string SourceId { get; set; } = "";
    public FlashcardElement PromptMask { get; set; }
    public FlashcardElement AnswerMask { get; set; }
}

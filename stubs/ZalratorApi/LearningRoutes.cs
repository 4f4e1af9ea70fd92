// Part of the server stand-in: learning books and their items, the review uploads (flashcard
// history and SRS states) and the lexeme-grade map of lesson items.
// Rows are the user's own: the user comes from the token, not from the body.
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Zalrator.Contracts.Extensions;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;

namespace ZalratorApi;

public static class LearningRoutes
{
    public static void MapLearningRoutes(this WebApplication app)
    {
        var api = app.MapGroup("/api").RequireAuthorization();

        api.MapPost("/learningbooks/addbook", async (LearningBookDto dto, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            if (string.IsNullOrEmpty(dto.LBUid) || await db.LearningBooks.AnyAsync(x => x.LBUid == dto.LBUid))
                return ApiHost.Error("a new book needs a new uid");
            var userId = me.Identity.Name;
            db.LearningBooks.Add(new LearningBook
            {
                LBUid = dto.LBUid, UserId = userId, LangTarget = dto.LangTarget, Title = dto.Title,
                Visibility = dto.Visibility, IsArchived = dto.IsArchived, IsDeleted = dto.IsDeleted,
                CreatedBy = userId, UpdatedBy = userId, SyncedAt = DateTime.UtcNow,
            });
            await db.SaveChangesAsync();
            return Results.Ok(true);
        });
        api.MapPost("/learningbooks/rename", (LearningBookDto dto, ClaimsPrincipal me, RemoteDbContext db)
            => ChangeBookAsync(db, me, dto.LBUid, b => b.Title = dto.Title));
        api.MapPost("/learningbooks/archive", (LearningBookArchivedDto dto, ClaimsPrincipal me, RemoteDbContext db)
            => ChangeBookAsync(db, me, dto.LBUid, b => b.IsArchived = dto.IsArchived));
        api.MapPost("/learningbooks/delete", (LearningBookUidDto dto, ClaimsPrincipal me, RemoteDbContext db)
            => ChangeBookAsync(db, me, dto.LBUid, b => b.IsDeleted = b.IsToDelete = true));

        // One row per item uid; a move to another book comes as an upsert with the new LBUid.
        api.MapPost("/learningitems/upsert", async (LearningItemDto dto, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var userId = me.Identity.Name;
            if (!await db.LearningBooks.AnyAsync(x => x.LBUid == dto.LBUid && x.UserId == userId))
                return ApiHost.Error("no such learning book", StatusCodes.Status404NotFound);
            var row = await db.LearningItems.FirstOrDefaultAsync(x => x.LearningItemUid == dto.LearningItemUid);
            if (row != null && row.UserId != userId)
                return ApiHost.Error("not your item", StatusCodes.Status403Forbidden);
            if (row == null)
                db.LearningItems.Add(row = new LearningItem { LearningItemUid = dto.LearningItemUid, UserId = userId, CreatedBy = userId });
            row.TargetLang = dto.TargetLang;
            row.LBUid = dto.LBUid;
            row.SourceTable = dto.SourceTable;
            row.SourceId = dto.SourceId;
            row.SourceType = dto.SourceType;
            row.HasQuiz = dto.HasQuiz;
            row.IsArchived = dto.IsArchived;
            row.UpdatedBy = userId;
            row.SyncedAt = row.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(true);
        });
        api.MapPut("/learningitems/archive", async (LearningItemArchivedDto dto, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var row = await db.LearningItems.FirstOrDefaultAsync(x => x.LearningItemUid == dto.ItemUid && x.UserId == me.Identity.Name);
            if (row == null)
                return ApiHost.Error("no such learning item", StatusCodes.Status404NotFound);
            row.IsArchived = dto.IsArchived;
            row.SyncedAt = row.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(true);
        });

        // The lessons that hold these lesson items (the app then pulls those lessons and items).
        api.MapPost("/lessonitems/resolve-lesson-uids", async (ResolveLessonUidsRequest req, RemoteDbContext db) =>
            Results.Ok(new ResolveLessonUidsResponse
            {
                LessonUids = await db.LessonItems.Where(x => req.LessonItemUids.Contains(x.LessonItemUid))
                    .Select(x => x.LessonUid).Distinct().ToListAsync(),
            }));

        // Review uploads: answered with the keys stored, which the app marks as synced.
        api.MapPost("/reviews/history/batch", async (List<FlashcardHistoryUpsertDto> dtos, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var userId = me.Identity.Name;
            var uids = dtos.Select(x => x.HistoryUid).ToList();
            var known = await db.FlashcardHistories.Where(x => uids.Contains(x.HistoryUid)).Select(x => x.HistoryUid).ToListAsync();
            foreach (var dto in dtos.Where(x => !known.Contains(x.HistoryUid)))
            {
                var row = dto.ToClass();
                row.UserId = row.CreatedBy = row.UpdatedBy = userId;
                row.Algorithm = dto.Algorithm;
                row.AlgoVersion = dto.AlgoVersion;
                row.CreatedAt = Utc(dto.CreatedAt);
                row.UpdatedAt = Utc(dto.UpdatedAt);
                row.SyncedAt = DateTime.UtcNow;
                db.FlashcardHistories.Add(row);
            }
            await db.SaveChangesAsync();
            return Results.Ok(new UpsertBatchResultDto(uids, DateTime.UtcNow));
        });
        // One state per user, source and direction (RemoteDbContext's unique index).
        api.MapPost("/reviews/srs/batch", async (List<SrsStateUpsertDto> dtos, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var userId = me.Identity.Name;
            foreach (var dto in dtos)
            {
                var row = await db.SrsStates.FirstOrDefaultAsync(x => x.UserId == userId && x.SourceTable == dto.SourceTable
                    && x.SourceRootId == dto.SourceRootId && x.SourceId == dto.SourceId
                    && x.PromptMask == dto.PromptMask && x.AnswerMask == dto.AnswerMask);
                if (row == null)
                    db.SrsStates.Add(row = new SrsState { SrsUid = Guid.NewGuid().ToString(), UserId = userId });
                var s = dto.ToClass();
                row.SourceTable = s.SourceTable;
                row.SourceRootId = s.SourceRootId;
                row.SourceId = s.SourceId;
                row.LexemeKey = s.LexemeKey;
                row.PromptMask = s.PromptMask;
                row.AnswerMask = s.AnswerMask;
                row.Stability = s.Stability;
                row.Difficulty = s.Difficulty;
                row.Reps = s.Reps;
                row.Lapses = s.Lapses;
                row.Interval = s.Interval;
                row.LastReviewedAt = s.LastReviewedAt is { } r ? Utc(r) : null;
                row.DueAt = s.DueAt is { } d ? Utc(d) : null;
                row.LastGrade = s.LastGrade;
                row.FsrsState = s.FsrsState ?? "";
                row.FsrsJson = s.FsrsJson;
                row.UpdatedAt = Utc(s.UpdatedAt);
                row.SyncedAt = DateTime.UtcNow;
            }
            await db.SaveChangesAsync();
            return Results.Ok(new UpsertBatchResultDto(dtos.Select(x => x.SourceId).Distinct().ToList(), DateTime.UtcNow));
        });

        // The user's grade of each lexeme that these lesson items hold.
        api.MapPost("/lexeme-grades/srs-map/by-lesson-items", async (LexemeMapByLessonItemsRequest req, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var userId = me.Identity.Name;
            var keys = db.LessonItemLexemes.Where(x => req.LessonItemUids.Contains(x.LessonItemUid)).Select(x => x.LexemeKey);
            var map = await db.LexemeGrades.Where(x => x.UserId == userId && keys.Contains(x.LexemeKey) && !x.IsToDelete)
                .ToDictionaryAsync(x => x.LexemeKey, x => (int)x.Grade);
            return Results.Ok(new LexemeMapByLessonItemsResponse(map));
        });
    }

    private static DateTime Utc(DateTime t) => t.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(t, DateTimeKind.Utc) : t.ToUniversalTime();

    private static async Task<IResult> ChangeBookAsync(RemoteDbContext db, ClaimsPrincipal me, string lbUid, Action<LearningBook> change)
    {
        var book = await db.LearningBooks.FirstOrDefaultAsync(x => x.LBUid == lbUid && x.UserId == me.Identity.Name);
        if (book == null)
            return ApiHost.Error("no such learning book", StatusCodes.Status404NotFound);
        change(book);
        book.UpdatedBy = me.Identity.Name;
        book.SyncedAt = book.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync();
        return Results.Ok(true);
    }
}

// Part of the server stand-in: the reading and video panes' word grades and saved word senses.
// Rows are the user's own: the user comes from the token.
using System.Security.Claims;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;

namespace ZalratorApi;

public static class ReadingRoutes
{
    public static void MapReadingRoutes(this WebApplication app)
    {
        var api = app.MapGroup("/api").RequireAuthorization();

        // The learner's grade of a word (Again..Easy, Learned, Skipped); the lesson it was graded in is kept as its hint.
        api.MapPost("/lexeme-grades/upsert", async (LexemeGradeUpsertRequest req, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            if (string.IsNullOrWhiteSpace(req.LexemeKey) || !Enum.IsDefined((FsrsGrade)req.Grade) || req.Grade == 0)
                return ApiHost.Error("LexemeKey and a grade 1-4, 8 or 9 are needed.");
            var userId = me.Identity.Name;
            var row = await db.LexemeGrades.FirstOrDefaultAsync(x => x.UserId == userId && x.LexemeKey == req.LexemeKey);
            if (row == null)
                db.LexemeGrades.Add(row = new LexemeGrade { UserId = userId, LexemeKey = req.LexemeKey });
            row.Grade = (FsrsGrade)req.Grade;
            row.SourceHint = req.LessonUid;
            row.IsToDelete = false;
            row.SyncedAt = row.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(true);
        });

        // Grades to colour a lesson's words: all of the learner's (globalColor) or those of the lesson's own words.
        api.MapGet("/lexeme-grades/srs-map/by-lesson/{lessonUid}", async (string lessonUid, bool? globalColor, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var userId = me.Identity.Name;
            var grades = db.LexemeGrades.Where(x => x.UserId == userId && !x.IsToDelete && x.Grade != FsrsGrade.None);
            if (globalColor != true)
            {
                var keys = db.LessonItemLexemes.Where(x => x.LessonUid == lessonUid).Select(x => x.LexemeKey);
                grades = grades.Where(x => x.SourceHint == lessonUid || keys.Contains(x.LexemeKey));
            }
            var map = await grades.ToDictionaryAsync(x => x.LexemeKey, x => (int)x.Grade);
            return Results.Ok(new LexemeMapByLessonResponse(lessonUid, map));
        });

        // Senses the learner kept, one row per (sentence, word, sense).
        api.MapPost("/saved-senses/upsert-batch", async (List<SavedSenseUpsertDto> dtos, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            if (dtos == null || dtos.Count == 0 || dtos.Count > 100)
                return ApiHost.Error("Send 1 to 100 senses.");
            var userId = me.Identity.Name;
            var keys = new List<string>();
            foreach (var d in dtos)
            {
                var row = await db.SavedSenses.FirstOrDefaultAsync(x => x.UserId == userId && x.SentenceLessonItemUid == d.SentenceLessonItemUid
                    && x.LexemeKey == d.LexemeKey && x.SenseKey == d.SenseKey);
                if (row == null)
                    db.SavedSenses.Add(row = new SavedSense { UserId = userId, SentenceLessonItemUid = d.SentenceLessonItemUid, LexemeKey = d.LexemeKey, SenseKey = d.SenseKey });
                row.LangTarget = d.LangTarget;
                row.LangNative = d.LangNative;
                row.LessonUid = d.LessonUid;
                row.Surface = d.Surface;
                row.Lemma = d.Lemma;
                row.PartOfSpeech = d.PartOfSpeech;
                row.Meaning = d.Meaning;
                row.Definition = d.Definition;
                row.SenseIndex = d.SenseIndex;
                row.SenseJson = JsonSerializer.Serialize(d);
                row.UpdatedAt = DateTime.UtcNow;
                keys.Add(row.SavedSenseUid);
            }
            await db.SaveChangesAsync();
            return Results.Ok(new UpsertSavedSensesResponse { Keys = keys, SyncedAt = DateTime.UtcNow });
        });
    }
}

/*
 * Saves a dictionary lookup result to the local store in three upserts: the lexeme itself, one
 * Word row per sense, and a WordForm for the looked-up surface text when it differs from the
 * lemma. Nothing is written unless the entry is non-null and both its lemma and lexeme id are
 * non-blank after trimming. All three kinds of rows share the trimmed lexeme id and target
 * language, which ties senses and forms back to the lexeme. Each row records the caller's user id.
 */
using Zalrator.Application.Helpers;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using System.Linq;

namespace RenraVel.Services.Translators;

public sealed class DictionaryWriter
{
    private readonly LocalDbContext _db;
    private readonly IWordLexemeRepository _wlRepo;
    private readonly IWordRepository _wordRepo;
    private readonly IWordFormRepository _wfRepo;

    public DictionaryWriter(
        LocalDbContext db,
        IWordLexemeRepository wlRepo,
        IWordRepository wordRepo,
        IWordFormRepository wfRepo)
    {
        _db = db;
        _wlRepo = wlRepo;
        _wordRepo = wordRepo;
        _wfRepo = wfRepo;
    }
    /// <summary>
    /// Later steps reuse the trimmed lemma and lexemeId computed here, so a lemma of "  run " is
    /// stored as "run" on the lexeme and on every sense row.
    /// </summary>
    public async Task UpsertFromLookupAsync(string userId, DictEntry entry, CancellationToken ct = default)
    {
        if (entry == null)
            return;

        var langTarget = entry.LangTarget;
        var langNative = entry.LangNative;

        var lemma = (entry.Lemma ?? "").Trim();
        if (string.IsNullOrWhiteSpace(lemma))
            return;

        var lexemeId = (entry.LexemeId ?? "").Trim();
        if (string.IsNullOrWhiteSpace(lexemeId))
            return;


        // -------------------------
        // 1) WordLexeme
        // -------------------------
        await _wlRepo.UpsertAsync(new WordLexeme
        {
            LexemeId = lexemeId,
            LangTarget = langTarget,
            Lemma = lemma,
            UpdatedBy = userId,
            UpdatedAt = DateTime.UtcNow,
            CreatedBy = userId,
            CreatedAt = DateTime.UtcNow,
        }, ct);

        // -------------------------
        // 2) Senses -> Word
        // -------------------------
        if (entry.Senses != null)
        {
            // Each sense becomes its own Word keyed by its trimmed SenseKey; null senses and blank
            // keys are skipped and the loop goes on, so one bad sense does not block the others.
            foreach (var sense in entry.Senses)
            {
                if (sense == null) continue;

                var wordId = (sense.SenseKey ?? "").Trim();
                if (string.IsNullOrWhiteSpace(wordId)) continue;

                await _wordRepo.UpsertAsync(new Word
                {
                    WordId = wordId,
                    LexemeId = lexemeId,
                    LangTarget = langTarget,
                    LangNative = langNative,

                    SenseIndex = sense.SenseIndex,
                    Lemma = lemma,

                    PartOfSpeech = sense.PartOfSpeech ?? "",
                    Definition = sense.Definition ?? "",
                    NativeMeaning = sense.Meaning ?? "",

                    // 你目前 Example 欄位 + ExampleTranslated（我們先填第一筆）
                    Example = sense.Examples?.FirstOrDefault()?.Source ?? "",
                    ExampleTranslated = sense.Examples?.FirstOrDefault()?.Translation ?? "",

                    Provider = "Azure",
                    Source = SenseSourceType.Lookup,

                    UpdatedBy = userId,
                    UpdatedAt = DateTime.UtcNow,
                    CreatedBy = userId,
                    CreatedAt = DateTime.UtcNow

                }, ct);
            }
        }

        // -------------------------
        // 3) Surface -> WordForm
        // -------------------------
        var surface = (entry.Surface ?? "").Trim();
        // Because the check ignores case, a surface of "Running" with lemma "running" adds no
        // form, while "ran" for lemma "run" does; an empty surface is skipped too.
        if (!string.IsNullOrWhiteSpace(surface) &&
            !string.Equals(surface, lemma, StringComparison.OrdinalIgnoreCase))
        {
            await _wfRepo.UpsertAsync(new WordForm
            {
                LangTarget = langTarget,
                LexemeId = lexemeId,

                FormText = surface,
                FormTextNorm = NormalizeForm(surface),

                Source = SenseSourceType.Lookup,

                UpdatedBy = userId,
                UpdatedAt = DateTime.UtcNow,
                CreatedBy = userId,
                CreatedAt = DateTime.UtcNow

            }, ct);
        }
    }

    /// <summary>
    /// The form key is the helper's surface normalization followed by invariant lower-casing, so
    /// forms that differ only in letter case get the same FormTextNorm.
    /// </summary>
    private static string NormalizeForm(string s) => LexemeHelper.NormalizeSurface(s).ToLowerInvariant();
}

/*
 * Stores inflected word forms, which are added, upserted singly or as a range, or resolved through
 * GetOrCreateAsync, which returns a string. Lookups go from a normalized form in a target language
 * back to its word, from a word id to all its forms, or from a raw inflected form. Changes since a
 * time can also be listed.
 */
using Zalrator.Domain.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalrator.Domain.Interfaces;

public interface IWordFormRepository
{
    Task AddAsync(WordForm form, CancellationToken ct = default);
    // 관리자 보정/마이그레이션용 업서트
    Task UpsertAsync(WordForm form, CancellationToken ct);
    Task UpsertRangeAsync(IEnumerable<WordForm> items, CancellationToken ct = default);
    // ✅ 새 메서드 (파라미터 기반만)

    Task<string> GetOrCreateAsync(WordForm form, CancellationToken ct);

    Task<WordForm?> FindWordByFormAsync(string langTarget, string formNorm, CancellationToken ct);
    Task<List<WordForm>> GetByWordIdAsync(string wordId, CancellationToken ct = default);
    Task<WordForm?> GetByInflectedFormAsync(string form, CancellationToken ct = default);
    Task<List<WordForm>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default);
}

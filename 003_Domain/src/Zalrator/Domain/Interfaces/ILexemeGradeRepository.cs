/*
 * Declares per-user lexeme grades: a key-to-grade map read, a single upsert returning a bool, and
 * bulk upsert from SrsState rows.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces;
public interface ILexemeGradeRepository
{
    Task<Dictionary<string, int>> GetGradeMapAsync(string userId, IReadOnlyList<string> lexemeKeys, CancellationToken ct);
    Task<bool> UpsertAsync(string userId, string lexemeKey, int grade, CancellationToken ct = default);
    Task UpsertFromSrsStatesAsync(IReadOnlyList<SrsState> states, CancellationToken ct);
}

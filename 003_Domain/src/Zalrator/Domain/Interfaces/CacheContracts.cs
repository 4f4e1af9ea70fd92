/*
 * Stores and reads the last sync time for each entity type and scope, and defines a localized
 * option record; MakeKey builds keys through SyncKey.For<T> unless an implementation overrides it.
 */
namespace Zalrator.Domain.Interfaces;

public record LocalizedOption(string Id, string DisplayName, string Lang, bool IsMachineTranslated, bool IsApproved);

/// <summary>
/// The key is the type name, "|", then the scope. For a type named Lesson, scope "u1" gives
/// "Lesson|u1", and a null, empty or whitespace scope gives "Lesson|__global__".
/// </summary>
public static class SyncKey
{
    // 推薦：按「Owner 或 租戶」維度做 scope；沒有就用 "__global__"
    public static string For<T>(string? scope = null)
        => typeof(T).Name + "|" + (string.IsNullOrWhiteSpace(scope) ? "__global__" : scope);
}

public interface ISyncStateRepository<T>
{
    void SetEntity(string entity);
    Task<DateTime?> GetLastSyncedAtAsync(string? scope = null, CancellationToken ct = default);
    Task SetLastSyncedAtAsync(string? scope, DateTime value, CancellationToken ct = default);
    // 可選：統一把 key 格式封裝起來（物件導向更順手）
    string MakeKey(string? scope = null) => SyncKey.For<T>(scope);
}

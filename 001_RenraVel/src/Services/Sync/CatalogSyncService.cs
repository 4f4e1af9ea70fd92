using System.Text.Json;
using RenraVel.Data;

namespace RenraVel.Services.Sync;

/// <summary>
/// The catalog/ownership store of the check table (CheckItemTablePage): catalog entries and
/// ownership records kept in one JSON file in the app's data folder. No server route holds catalog
/// data, so the sync steps keep the records on this device and send nothing.
/// </summary>
public class CatalogSyncService : ICatalogSyncService
{
    private readonly string _path = Path.Combine(FileSystem.AppDataDirectory, "catalog.json");
    private readonly SemaphoreSlim _gate = new(1, 1);

    private sealed class Store
    {
        public List<CatalogItem> CatalogItems { get; set; } = new();

        public List<Ownership> Ownerships { get; set; } = new();
    }

    public async Task<List<CatalogItem>> GetCatalogItemAsync(Guid catalogItemId)
        => (await ReadAsync()).CatalogItems.Where(c => c.Id == catalogItemId).ToList();

    public async Task<(Ownership Ownership, int Index)> GetOwnershipWithIndexAsync(Guid ownershipId)
    {
        var ownerships = (await ReadAsync()).Ownerships;
        var index = ownerships.FindIndex(o => o.Id == ownershipId);
        return (index < 0 ? null : ownerships[index], index);
    }

    public async Task<(Ownership Ownership, int Index, List<Ownership> Items)> GetOwnershipWithItemIndexAsync(Guid ownershipId)
    {
        var (ownership, index) = await GetOwnershipWithIndexAsync(ownershipId);
        return (ownership, index, ownership == null ? new() : new() { ownership });
    }

    public Task UpsertOwnershipAsync(Ownership ownership)
        => ChangeAsync(store => Upsert(store.Ownerships, ownership, o => o.Id == ownership.Id));

    /// <summary>No server keeps ownerships; <see cref="UpsertOwnershipAsync"/> has stored it here.</summary>
    public Task SyncOwnershipAsync(Ownership ownership) => Task.CompletedTask;

    public Task SaveAndSyncCatalogItemAsync(CatalogItem catalogItem)
        => ChangeAsync(store => Upsert(store.CatalogItems, catalogItem, c => c.Id == catalogItem.Id));

    private static void Upsert<T>(List<T> list, T item, Predicate<T> same)
    {
        var index = list.FindIndex(same);
        if (index < 0) list.Add(item); else list[index] = item;
    }

    private async Task<Store> ReadAsync()
    {
        await _gate.WaitAsync();
        try { return await LoadAsync(); }
        finally { _gate.Release(); }
    }

    private async Task ChangeAsync(Action<Store> change)
    {
        await _gate.WaitAsync();
        try
        {
            var store = await LoadAsync();
            change(store);
            await File.WriteAllTextAsync(_path, JsonSerializer.Serialize(store));
        }
        finally { _gate.Release(); }
    }

    private async Task<Store> LoadAsync()
        => File.Exists(_path) ? JsonSerializer.Deserialize<Store>(await File.ReadAllTextAsync(_path)) : new Store();
}

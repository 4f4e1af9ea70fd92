using RenraVel.Data;

namespace RenraVel.Services.Sync;

/// <summary>
/// What the catalog/ownership check table (CheckItemTablePage, CheckItemTableViewModel) asks of a
/// sync service. No entity, local table or server route holds catalog items or ownerships, and
/// <see cref="ISyncService"/> (MainSyncService) syncs lessons, words, books and reviews only, so
/// <see cref="CatalogSyncService"/> keeps them on the device.
/// </summary>
public interface ICatalogSyncService
{
    Task<List<CatalogItem>> GetCatalogItemAsync(Guid catalogItemId);

    Task<(Ownership Ownership, int Index)> GetOwnershipWithIndexAsync(Guid ownershipId);

    Task<(Ownership Ownership, int Index, List<Ownership> Items)> GetOwnershipWithItemIndexAsync(Guid ownershipId);

    Task UpsertOwnershipAsync(Ownership ownership);

    Task SyncOwnershipAsync(Ownership ownership);

    Task SaveAndSyncCatalogItemAsync(CatalogItem catalogItem);
}

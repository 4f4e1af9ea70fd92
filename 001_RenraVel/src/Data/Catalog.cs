using CommunityToolkit.Mvvm.ComponentModel;

namespace RenraVel.Data;

// The catalog/ownership check table (CheckItemTablePage, CheckItemTableViewModel) reads and writes
// these through ICatalogSyncService (CatalogSyncService keeps them on the device; its server has no
// route for them), so these are only the shapes those callers use.

/// <summary>A catalog entry: the ownership record it belongs to and the parts of speech it can be filtered by.</summary>
public class CatalogItem
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public Guid? OwnershipId { get; set; }

    public List<string> PosFilterValues { get; set; } = new();
}

/// <summary>A user's ownership record of a catalog entry: the choices made on the check table.</summary>
public class Ownership
{
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>";"-joined selected values, e.g. "noun;verb".</summary>
    public string Choice { get; set; }

    /// <summary>Price points 1–5 chosen on the check table.</summary>
    public int ChoiceCoinBias { get; set; }

    /// <summary>Price points 1–5 the entry was taken at.</summary>
    public int EntryPricePoints { get; set; }

    /// <summary>Rating 1–5.</summary>
    public int Rate { get; set; }

    public DateTimeOffset LastChangedAt { get; set; }

    public DateTimeOffset UpdatedAt { get; set; }
}

/// <summary>One selectable filter value (a meaning or part of speech) of the check table.</summary>
public partial class FilterChip : ObservableObject
{
    [ObservableProperty]
    private string text;

    [ObservableProperty]
    private bool isSelected;
}

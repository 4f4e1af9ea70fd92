using System.Collections.ObjectModel;
using Zalrator.Domain.Entities;

namespace RenraVel.ViewModels;

/// <summary>
/// One row in the IPA Practice section.
/// </summary>
public sealed class PronEntry
{
    public string Key { get; init; } = "";
    public string Ipa { get; init; } = "";
    public string IpaTts { get; init; } = "";
    public string Show { get; init; } = "";
    /// <summary>The row's label in the entry list.</summary>
    public string Title => Key;
    /// <summary>
    /// Null when the row has no lesson item behind it.
    /// </summary>
    public LessonItem? Entity { get; init; }
    /// <summary>
    /// Starts as an empty collection, so an entry with no examples needs no null check.
    /// </summary>
    public ObservableCollection<PronExampleItem> Examples { get; init; } = new();
}

/// <summary>
/// One example phrase under a <see cref="PronEntry"/>.
/// </summary>
public sealed class PronExampleItem
{
    public PronExampleItem(string text) => Text = text;
    public string Text { get; }
}

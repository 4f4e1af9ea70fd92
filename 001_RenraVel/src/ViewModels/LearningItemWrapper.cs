/*
 * Wraps a learning item for the UI, adding observable selection, expansion and editing flags and
 * typed views of a separately assigned source entity. The entity's runtime type, and for lesson
 * items their ItemType, decide which typed accessors are non-null, and the display strings fall
 * through them in order. Archiving writes through to the wrapped item and notifies both the flag
 * and the heart glyph.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Enums;

namespace RenraVel.ViewModels;

/// <summary>
/// UI wrapper around a <see cref="Ecko.Domain.Entities.LearningItem"/> with per-item selection state.
/// </summary>
public partial class LearningItemWrapper : ObservableObject
{
    [ObservableProperty]
    private bool isSelected;

    [ObservableProperty]
    private bool isExpanded;

    /// <summary>True while the detail editor for this row is open.</summary>
    [ObservableProperty]
    private bool isInEditing;

    [ObservableProperty]
    private WordWrapper wordDetail;

    public LearningItem Item { get; }

    // --- Convenience passthroughs ---
    public string SourceTable => Item.SourceTable;
    public string SourceId => Item.SourceId;

    public object SourceEntity { get; set; }

    /// <summary>
    /// A source that is not a LessonItem, including null, reports Word.
    /// </summary>
    public LessonItemType ItemType =>
        (SourceEntity as LessonItem)?.ItemType ?? LessonItemType.Word;

    public LessonItem LessonWord =>
        ItemType == LessonItemType.Word ? SourceEntity as LessonItem : null;

    public LessonItem LessonPhrase =>
        ItemType == LessonItemType.Phrase ? SourceEntity as LessonItem : null;

    public LessonItem LessonSentence =>
        ItemType == LessonItemType.Sentence ? SourceEntity as LessonItem : null;

    /// <summary>
    /// These casts ignore ItemType and return null unless SourceEntity is an instance of that type.
    /// </summary>
    public Word Word { get { return SourceEntity as Word; } }
    public WordPhrase Phrase { get { return SourceEntity as WordPhrase; } }
    public WordSentence Sentence { get { return SourceEntity as WordSentence; } }

    /// <summary>
    /// Sentence targets have each full-width slash replaced by a space; the result is empty when no
    /// lesson accessor matches.
    /// </summary>
    public string DisplayTarget =>
        LessonWord?.Target ??
        LessonPhrase?.Target ??
        LessonSentence?.Target?.Replace("／", " ") ??
        "";

    public string DisplayNative =>
        LessonWord?.Native ??
        LessonPhrase?.Native ??
        LessonSentence?.Native ??
        "";

    /// <summary>♡ when archived, ♥ otherwise.</summary>
    public string Heart => Item.IsArchived ? "♡" : "♥";

    public bool IsArchived
    {
        get => Item.IsArchived;
        set
        {
            if (Item.IsArchived != value) Item.IsArchived = value;
            // Both notifications fire even when the value is unchanged.
            OnPropertyChanged(nameof(IsArchived));
            OnPropertyChanged(nameof(Heart));
        }
    }

    public System.Windows.Input.ICommand SaveCommand { get; }
    public System.Windows.Input.ICommand DeleteCommand { get; }

    /// <summary>
    /// SourceEntity is not set here, so until it is assigned, every typed accessor returns null and
    /// ItemType is Word.
    /// </summary>
    public LearningItemWrapper(LearningItem item)
    {
        Item = item;
    }
}

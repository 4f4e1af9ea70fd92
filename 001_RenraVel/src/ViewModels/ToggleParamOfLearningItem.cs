using Zalrator.Domain.Entities;
using Microsoft.Maui.Controls;

namespace RenraVel.ViewModels;

/// <summary>
/// Parameters for toggling a <see cref="LearningItemWrapper"/> in a <see cref="Book"/>.
/// </summary>
public sealed class ToggleParamOfLearningItem
{
    public LearningItemWrapper Item { get; }
    public LearningBook Book { get; }
    /// <summary>
    /// Membership before the toggle, so the handler can tell whether to add the item to the book or
    /// remove it.
    /// </summary>
    public bool CurrentlyIn { get; }
    /// <summary>Optional view hosting the toggle; may be null.</summary>
    public Element? Host { get; }

    /// <summary>
    /// Only host is optional; the other arguments are stored exactly as given.
    /// </summary>
    public ToggleParamOfLearningItem(LearningItemWrapper item, LearningBook book, bool currentlyIn, Element? host = null)
    {
        Item = item;
        Book = book;
        CurrentlyIn = currentlyIn;
        Host = host;
    }
}

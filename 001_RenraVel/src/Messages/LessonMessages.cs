using CommunityToolkit.Mvvm.Messaging.Messages;

namespace RenraVel.Messages;

// Messenger messages (WeakReferenceMessenger) exchanged by the lesson, reading, video and
// two-pane host pages.

/// <summary>
/// Asks the lesson item list to scroll the row at <paramref name="Index"/> to the top.
/// </summary>
public sealed record ScrollToMessage(int Index);

/// <summary>
/// Sent when the two-pane host switches its page type (video / study pane), so the host
/// recomputes its grid.
/// </summary>
public sealed record PageTypeMessage(string PageTypeText);

/// <summary>
/// A lexeme's grade (1 Again, 2 Hard, 3 Good, 4 Easy) was set on one page; the other pages
/// that show the same lesson repaint it.
/// </summary>
public sealed record LexemeGradeChangedMessage(string LexemeKey, int Grade);

/// <summary>
/// The grades whose words are masked (cloze) changed.
/// </summary>
public sealed record MaskGradesChangedMessage(List<int> Grades);

/// <summary>
/// Kana (ruby) above Japanese text was switched on or off.
/// </summary>
public sealed class ShowKanaChangedMessage : ValueChangedMessage<bool>
{
    public ShowKanaChangedMessage(bool value) : base(value) { }
}

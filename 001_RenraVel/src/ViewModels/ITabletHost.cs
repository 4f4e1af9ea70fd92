using RenraVel.Views;

namespace RenraVel.ViewModels;

/// <summary>
/// Represents the tablet UI host interface for managing the right-hand pane content.
/// Supports lesson items, reading, flashcard, and video display modes.
/// </summary>
public interface ITabletHost
{
    /// <summary>
    /// Gets the current right pane mode being displayed.
    /// </summary>
    RightPaneMode CurrentRightPaneMode();

    /// <summary>
    /// Switches to and displays the specified right pane mode.
    /// </summary>
    /// <param name="mode">The target mode: LessonItems, Reading, Flashcard, or Video.</param>
    Task ShowRightPaneModeAsync(RightPaneMode mode);

    /// <summary>
    /// Loads and displays a YouTube video in the right pane.
    /// </summary>
    /// <param name="videoId">The YouTube video ID to load and display.</param>
    Task LoadYTPage(string videoId);

    /// <summary>
    /// Handles back pane navigation.
    /// </summary>
    /// <returns>True if back navigation was handled; otherwise false.</returns>
    Task<bool> TryBackPaneAsync();
}

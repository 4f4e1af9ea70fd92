using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Zalrator.Domain.Entities;
using Zalrator.Domain.ReadModels;
using RenraVel.Models;
using RenraVel.Services;

namespace RenraVel.ViewModels;

/// <summary>
/// The learning history of HistoryPage: the signed-in user's flashcard reviews, newest first, as
/// the local store holds them.
/// </summary>
public partial class HistoryPageViewModel : ObservableObject
{
    private readonly IFlashcardHistoryService _historyService;

    public HistoryPageViewModel(IFlashcardHistoryService historyService)
    {
        _historyService = historyService;
    }

    public ObservableCollection<FlashcardHistory> Items { get; } = new();

    /// <summary>Reloads the list: the latest page (FlashcardHistoryQuery's default size) of the user's reviews.</summary>
    public async Task LoadAsync(CancellationToken ct = default)
    {
        var result = await _historyService.QueryAsync(
            new FlashcardHistoryQuery { UserId = UserSession.Instance.UserId }, ct);

        Items.Clear();
        foreach (var history in result.Items)
            Items.Add(history);
    }
}

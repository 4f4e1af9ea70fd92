/*
 * Lists the user's learning books for the current target language as wrappers that carry SRS
 * summary counts, and lets the view add, rename, archive, delete and open them. The constructor
 * starts loading without awaiting it. Each load clears the wrappers, rebuilds them and selects the
 * first one. Archive and delete remove a row only after the user confirms and the service call
 * returns. Load and add errors are shown as an alert.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace RenraVel.ViewModels;


public partial class LearningBookViewModel : ObservableObject
{
    /// <summary>
    /// This value is computed, so OnSelectedBookWrapperChanged raises its change notification
    /// whenever the selected wrapper changes.
    /// </summary>
    public string? SelectedBookUid => SelectedBookWrapper?.Book.LBUid;
    public string CurrentLearningBookUid => AppSettings.CurrentLearningBookUid;
    public ObservableCollection<LearningBookWrapper> BookWrappers { get; } = new();
    [ObservableProperty]
    public partial LearningBookWrapper? SelectedBookWrapper { get; set; }
    private readonly ILearningBookLocalService _bookService;
    private readonly ISrsQuizSummaryService _srsQuizSummaryService;
    [ObservableProperty]
    public partial string CurrentLBUid { get; set; } = "";
    [ObservableProperty]
    public partial string NewBook { get; set; } = "";
    public int CurrentSpan { get; set; } = 4;
    public LearningBookViewModel(
        ILearningBookLocalService bookService,
        ISrsQuizSummaryService srsQuizSummaryService
        )
    {
        _bookService = bookService;
        _srsQuizSummaryService = srsQuizSummaryService;
        // The constructor cannot await, so the task is discarded. LoadAsync catches its own
        // exceptions and shows them in an alert, so none escape unobserved.
        _ = LoadAsync();
    }

    partial void OnSelectedBookWrapperChanged(LearningBookWrapper? value)
    {
        OnPropertyChanged(nameof(SelectedBookUid));
    }

    public async Task LoadAsync()
    {
        try
        {
            NewBook = "";
            var userId = UserSession.Instance.UserId;
            var langTarget = AppSettings.LangTarget;
            // The service is given a callback that fetches again without a callback and rebuilds
            // the list. Whenever it runs, it replaces whatever the first fetch displayed.
            var books = await _bookService.GetListAsync(
                userId, langTarget, 
                async () =>
                {
                    var books = await _bookService.GetListAsync(userId, langTarget);
                    await RefreshListAsync(userId, books);
                });

            await RefreshListAsync(userId, books);

        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlertAsync("Alert", ex.Message, "OK");
        }
    }

    private async Task RefreshListAsync(string userId, List<LearningBook> books)
    {
        // The list is rebuilt from scratch. Each book awaits its service calls before the next
        // book starts, so a list of n books makes its calls in sequence. The counts shown come
        // from the SRS summary.
        BookWrappers.Clear();
        foreach (var book in books)
        {
            var now = DateTime.Now.Date;
            var tomorrow = now.AddDays(1);
            var todoCount = await _bookService.GetTotalDueCountByBookAsync(
                userId, book.LBUid, tomorrow);
            var itemCount = await _bookService.ItemCountAsync(book.LBUid);
            var sumDto = await _srsQuizSummaryService.GetBookSummaryAsync(userId, book.LBUid);
            var wrapper = new LearningBookWrapper(book, sumDto);
            wrapper.InEditing = false;
            BookWrappers.Add(wrapper);
        }
        // After every refresh the selection is the first book, or null if there are no books.
        SelectedBookWrapper = BookWrappers.FirstOrDefault();
    }

    [RelayCommand]
    public async Task AddBookAsync()
    {
        try
        {
            var userId = UserSession.Instance.UserId;
            var langTarget = AppSettings.LangTarget;
            await _bookService.AddBookAsync(userId, langTarget, NewBook);
            // A full reload makes the new book appear with its summary counts. If AddBookAsync
            // throws, the reload is skipped and the typed title stays in NewBook.
            await LoadAsync();
            NewBook = "";
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlertAsync("Alert", ex.Message, "OK");
        }
    }

    public event EventHandler<string>? ShowMessageRequested;

    private ICommand? _openBookCommand;
    /// <summary>
    /// The command is created on first access and then cached. It raises ShowMessageRequested with
    /// the wrapper as sender and an empty message, so the page decides what opening means.
    /// </summary>
    public ICommand OpenBookCommand =>
        _openBookCommand ??= new Command<LearningBookWrapper>(OpenBookCommandAsync);

    private void OpenBookCommandAsync(LearningBookWrapper? wrapper)
    {
        ShowMessageRequested?.Invoke(wrapper, "");
    }

    [RelayCommand]
    public void RenameBook(LearningBookWrapper? wrapper)
    {
        if (wrapper == null)
            return;

        // This only switches on edit mode. Typed text goes straight into the book through
        // wrapper.Title until SaveBook or CancelEdit ends editing.
        wrapper.InEditing = true;
    }

    [RelayCommand]
    public async Task ArchiveBook(LearningBookWrapper? wrapper)
    {
        if (wrapper == null)
            return;
        var confirm = await Shell.Current.DisplayAlertAsync(
            "確認封存", $"是否要封存『{wrapper.Book.Title}』？", "封存", "取消");
        if (!confirm)
            return;
        // The row is removed only after the service call, so an exception leaves it in the list.
        await _bookService.SetArchivedAsync(wrapper.Book.LBUid, true);
        BookWrappers.Remove(wrapper);
    }

    [RelayCommand]
    public async Task DeleteBook(LearningBookWrapper? wrapper)
    {
        if (wrapper == null)
            return;
        var confirm = await Shell.Current.DisplayAlertAsync(
            "確認刪除", $"是否要刪除『{wrapper.Book.Title}』？", "刪除", "取消");
        if (!confirm)
            return;
        await _bookService.DeleteAsync(wrapper.Book.LBUid);
        BookWrappers.Remove(wrapper);
    }

    [RelayCommand]
    public async Task SaveBook(LearningBookWrapper? wrapper)
    {
        // A blank title is not saved, and edit mode stays on.
        if (wrapper == null || string.IsNullOrWhiteSpace(wrapper.Book.Title))
            return;

        await _bookService.RenameAsync(wrapper.Book);
        wrapper.InEditing = false;

    }
    /// <summary>
    /// Editing ends without saving, and the typed title remains in the in-memory book.
    /// </summary>
    public async void OnEntryCompleted(LearningBookWrapper wrapper)
    {
        wrapper.InEditing = false;
    }

    [RelayCommand]
    public async void CancelEdit(LearningBookWrapper wrapper)
    {
        // The stored title is reloaded, undoing edits that the Title setter wrote into the shared
        // LearningBook.
        wrapper.Title = await _bookService.GetTitleAsync(wrapper.Book.LBUid);
        wrapper.InEditing = false;
    }
}

public partial class LearningBookWrapper : ObservableObject
{
    private readonly LearningBook _book;

    [ObservableProperty]
    public partial bool InEditing { get; set; }

    public int ItemCount { get; set; }
    public int NewCards { get; set; }
    public int LearningCards { get; set; }
    public int ToReviewCards { get; set; }
    public bool NotInEditing => !InEditing;

    /// <summary>
    /// The counts are copied once and raise no change notifications, so they update only when the
    /// list is rebuilt.
    /// </summary>
    public LearningBookWrapper(LearningBook book, SrsQuizSummaryDto sumDto)
    {
        _book = book;
        ItemCount = sumDto.ItemCount;
        NewCards = sumDto.NewCards;
        LearningCards = sumDto.LearningCards;
        ToReviewCards = sumDto.ToReviewCards;
    }

    partial void OnInEditingChanged(bool value)
    {
        OnPropertyChanged(nameof(NotInEditing));
    }

    public string Title
    {
        get => _book.Title;
        set
        {
            // Change is raised only for a different value. The new value is written into the
            // wrapped LearningBook itself, so anyone holding Book sees the edit.
            if (_book.Title != value)
            {
                _book.Title = value;
                OnPropertyChanged(nameof(Title));
            }
        }
    }

    public LearningBook Book => _book;
}

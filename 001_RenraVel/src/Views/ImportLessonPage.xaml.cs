/*
 * Shows an import-lesson view model and arranges its panels to fit the page width. A Shell query
 * carrying "lessonUid" clears the view model's content, passes it the uid, and switches the page
 * from translating mode to vocabulary mode. Each size allocation rebuilds the Contexts grid and
 * places Context beside or above either Native or Vocab, depending on that mode.
 */
using RenraVel.ViewModels;
using Microsoft.Maui.Controls.Xaml;

namespace RenraVel.Views;

public partial class ImportLessonPage : ContentPage, IQueryAttributable
{
    private readonly ImportLessonViewModel _vm;
    /// <summary>
    /// Starts true, so Native is laid out; once a lesson uid arrives, Vocab is laid out instead.
    /// </summary>
    private bool _IsTranslating = true;

    public ImportLessonPage(ImportLessonViewModel vm)
    {
        InitializeComponent();

		BindingContext = vm;
        _vm = vm;

        var parts = Shell.Current.CurrentState.Location.OriginalString.Trim('/').Split('/');
        string? baseRoute = parts.FirstOrDefault();
	}
    protected override void OnAppearing()
    {
        base.OnAppearing();
        
        string a = $"BC = {BindingContext?.GetType().Name}";

        var bc = _vm.Native;
    }

 public void ApplyQueryAttributes(IDictionary<string, object> query)
{
    // The query is ignored unless the binding context is the import view model.
    if (BindingContext is not ImportLessonViewModel vm)
        return;

    // Without a lessonUid key, nothing changes and the page stays in translating mode.
    if (!query.TryGetValue("lessonUid", out var raw))
        return;

    vm.ClearContent();
    // The as cast passes null when the value is not a string.
    vm.SetLessonUid(raw as string);
    // No relayout happens here; the new mode only shows the next time OnSizeAllocated runs.
    _IsTranslating = false;
}

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        UpdateLayoutBasedOnWidth(Width);
    }

    private void UpdateLayoutBasedOnWidth(double width)
    {
        // Clear existing definitions to avoid accumulation
        Contexts.RowDefinitions.Clear();
        Contexts.ColumnDefinitions.Clear();

        // At width 800 the grid gets two star columns, with Context in column 0 and Native in
        // column 1. At width 600 it gets two star rows, with Context in row 0 and Native in row 1.
        if (width > 700) // side‑by‑side
        {
            // 2 equal columns
            Contexts.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            Contexts.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Grid.SetRow(Context, 0);
            Grid.SetColumn(Context, 0);
            if (_IsTranslating)
            {      
                 Grid.SetRow(Native, 0);
                 Grid.SetColumn(Native, 1);
            }
            else
            {
                Grid.SetRow(Vocab, 0);
                Grid.SetColumn(Vocab, 2);
            }
        }
        else // narrow screen → stacked
        {
            // 2 equal rows
            Contexts.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            Contexts.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            Grid.SetRow(Context, 0);
            Grid.SetColumn(Context, 0);
            if (_IsTranslating)
            {      
                 Grid.SetRow(Native, 1);
                 Grid.SetColumn(Native, 0);
            }
            else
            {
                Grid.SetRow(Vocab, 2);
                Grid.SetColumn(Vocab, 0);
            }
           
        }
    }
}

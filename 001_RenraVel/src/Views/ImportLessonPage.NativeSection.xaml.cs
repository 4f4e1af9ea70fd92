/*
 * Builds the import page's native-language area in code: a three-row grid of title entry, label
 * and chunk editor shares one cell with the word and phrase lists, all bound to
 * ImportLessonViewModel.
 */
using RenraVel.ViewModels;

namespace RenraVel.Views;

public partial class ImportLessonPage : ContentPage, IQueryAttributable
{
    // Native-language area of the page and the word and phrase lists.
    // The native grid shows while the native view is on, the lists while it is off.
    private View BuildNativeSection()
    {
        // The two Auto rows size to the entry and label, and the Star row gives the editor all
        // remaining height.
        Native.RowDefinitions = new RowDefinitionCollection
        {
            new RowDefinition(GridLength.Auto),
            new RowDefinition(GridLength.Auto),
            new RowDefinition(GridLength.Star),
        };
        Native.SetBinding(VisualElement.IsVisibleProperty,
            static (ImportLessonViewModel vm) => vm.ShowNative);

        var nativeTitleEntry = new Entry();
        // Entry and Editor text bindings are two-way by default, so edits flow back to the view
        // model.
        nativeTitleEntry.SetBinding(Entry.TextProperty,
            static (ImportLessonViewModel vm) => vm.NativeTitle);
        Native.Add(nativeTitleEntry, 0, 0);

        var nativeLabel = new Label();
        nativeLabel.SetBinding(Label.TextProperty,
            static (ImportLessonViewModel vm) => vm.Native);
        Native.Add(nativeLabel, 0, 1);

        var nativeChunksEditor = new Editor();
        nativeChunksEditor.SetBinding(Editor.TextProperty,
            static (ImportLessonViewModel vm) => vm.NativeChunks);
        Native.Add(nativeChunksEditor, 0, 2);

        var termLists = new VerticalStackLayout();
        // This binds to a separate property from ShowNative, so the view model must keep the two
        // opposite, or both panels or neither will appear.
        termLists.SetBinding(VisualElement.IsVisibleProperty,
            static (ImportLessonViewModel vm) => vm.NotShowNative);

        var wordList = new CollectionView();
        wordList.SetBinding(ItemsView.ItemsSourceProperty,
            static (ImportLessonViewModel vm) => vm.WordItems);
        termLists.Add(wordList);

        var phraseList = new CollectionView();
        phraseList.SetBinding(ItemsView.ItemsSourceProperty,
            static (ImportLessonViewModel vm) => vm.PhraseItems);
        termLists.Add(phraseList);

        // With no row or column definitions, both children share one cell and overlap.
        var section = new Grid();
        section.Add(Native);
        section.Add(termLists);
        return section;
    }
}

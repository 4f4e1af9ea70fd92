/*
 * Builds, in code only, the editing form for one lesson item. CreateLessonItemEditor stacks
 * section headings, thin dividers and captioned rows inside a rounded border. The smaller factory
 * methods each make one control and bind it to a property path. No binding here sets a Source, so
 * every path resolves against the BindingContext the returned view inherits once it is placed on
 * the page. Editors and switches bind two-way so changes flow back into the bound object, while
 * labels, buttons and the chunk list only read from it.
 */
using RenraVel.ViewModels;
using Microsoft.Maui.Controls.Shapes;

namespace RenraVel.Views;

public partial class LessonItemPage : ContentPage
{
    /// <summary>
    /// Written as one expression, so each call returns a new, independent tree and nothing is
    /// cached. Dotted paths such as "WordDetail.Lemma" walk nested properties. If WordDetail is
    /// null, the label gets the default value and stays blank instead of throwing.
    /// </summary>
    private static View CreateLessonItemEditor()
        => new Border
        {
            Padding = new Thickness(20),
            StrokeShape = new RoundRectangle { CornerRadius = 24 },
            Content = new VerticalStackLayout
            {
                Spacing = 16,
                Children =
                {
                    CreateLabel("Reference", 22, true),
                    CreateRow("Item UID", CreateValueLabel(nameof(LessonItemWrapper.ItemUid))),
                    CreateCommandButton("Speak", nameof(LessonItemWrapper.SpeakCommand)),
                    CreateSeparator(),
                    CreateLabel("Primary media", 20, true),
                    CreateRow("Speaker", CreateValueLabel(nameof(LessonItemWrapper.Speaker))),
                    CreateRow("Show speaker", CreateSwitch(nameof(LessonItemWrapper.ShowSpeaker))),
                    CreateSeparator(),
                    CreateLabel("Chunks", 20, true),
                    CreateRow("Native chunks", CreateEditor(nameof(LessonItemWrapper.EffectiveNativeChunks), "Native chunks")),
                    CreateRow("Target chunks", CreateEditor(nameof(LessonItemWrapper.EffectiveTargetChunks), "Target chunks")),
                    CreateSeparator(),
                    CreateLabel("Translations", 20, true),
                    CreateRow("Native", CreateEditor(nameof(LessonItemWrapper.EffectiveNative))),
                    CreateCommandButton("Save Item", nameof(LessonItemWrapper.SaveItemCommand)),
                    CreateRow("Modified", CreateSwitch(nameof(LessonItemWrapper.IsModified))),
                    CreateSeparator(),
                    CreateLabel("Word detail", 20, true),
                    CreateRow("Part of speech", CreateValueLabel("WordDetail.PartOfSpeech")),
                    CreateRow("Lemma", CreateValueLabel("WordDetail.Lemma")),
                    CreateRow("IPA", CreateValueLabel("WordDetail.IPA")),
                    CreateSeparator(),
                    CreateLabel("Word detail chunks", 20, true),
                    CreateRow("Chunks", CreateChunkList()),
                    CreateSeparator(),
                    CreateLabel("Word usage", 20, true),
                    CreateRow("Heart", CreateValueLabel(nameof(LessonItemWrapper.Heart))),
                    CreateSeparator(),
                    CreateLabel("Word student exercise", 20, true),
                    CreateRow("Exercise native", CreateEditor(nameof(LessonItemWrapper.EffectiveNative))),
                    CreateRow("Exercise", CreateValueLabel("WordDetail.Ex")),
                    CreateCommandButton("Speak", nameof(LessonItemWrapper.SpeakExCommand)),
                    CreateSeparator(),
                    CreateLabel("Word example", 20, true),
                    CreateRow("Example", CreateValueLabel("WordDetail.Example")),
                    CreateSeparator(),
                    CreateLabel("Phrase exercise / example", 20, true),
                    CreateRow("Exercise", CreateValueLabel("PhraseDetail.Ex")),
                    CreateRow("Example", CreateEditor("PhraseDetail.Example")),
                    CreateRow("Edit example", CreateEditor("PhraseDetail.Example"))
                }
            }
        };

    /// <summary>
    /// The bold flag maps to FontAttributes.Bold or None. Section headings use 22 or 20 bold, and
    /// row captions use 20 regular.
    /// </summary>
    private static Label CreateLabel(string text, double fontSize, bool bold)
        => new()
        {
            Text = text,
            FontSize = fontSize,
            FontAttributes = bold ? FontAttributes.Bold : FontAttributes.None
        };

    /// <summary>
    /// A childless layout one unit high, with a gray background at 20% opacity, draws as a faint
    /// horizontal divider.
    /// </summary>
    private static VerticalStackLayout CreateSeparator()
        => new() { HeightRequest = 1, Opacity = 0.2, BackgroundColor = Colors.Gray };

    private static Border CreateRow(string label, View content)
    {
        // The caption column is fixed at 150 units and the content takes the remaining width. The
        // single Auto row sizes to its taller cell, so an editor that grows with its text makes
        // the whole row taller.
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(150) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            },
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto }
            }
        };

        // Grid.Add takes column before row, so the caption sits in column 0 and the content in
        // column 1.
        grid.Add(CreateLabel(label, 20, false), 0, 0);
        grid.Add(content, 1, 0);

        // Padding is 16 horizontally and 12 vertically around the grid.
        return new Border
        {
            Padding = new Thickness(16, 12),
            StrokeShape = new RoundRectangle { CornerRadius = 32 },
            Content = grid
        };
    }

    private static Label CreateValueLabel(string valuePath)
    {
        var label = new Label { FontSize = 18 };
        // The default binding mode for Label.Text is one-way, so this label only displays the
        // source value.
        label.SetBinding(Label.TextProperty, new Binding(valuePath));
        return label;
    }

    private static Editor CreateEditor(string valuePath, string? placeholder = null)
    {
        // TextChanges auto-sizing lets the editor's height follow its line count rather than
        // scroll.
        var editor = new Editor
        {
            AutoSize = EditorAutoSizeOption.TextChanges,
            FontSize = 18
        };
        // With TwoWay, each edit writes back to the source property, for example
        // EffectiveNativeChunks.
        editor.SetBinding(Editor.TextProperty, new Binding(valuePath, BindingMode.TwoWay));
        // The placeholder is set only when a caller passes one; otherwise the Editor keeps its
        // default.
        if (placeholder != null)
        {
            editor.Placeholder = placeholder;
        }
        return editor;
    }

    private static Switch CreateSwitch(string valuePath)
    {
        var switchControl = new Switch();
        // Toggling the switch writes back through TwoWay, so flipping "Show speaker" sets
        // ShowSpeaker on the bound object.
        switchControl.SetBinding(Switch.IsToggledProperty, new Binding(valuePath, BindingMode.TwoWay));
        return switchControl;
    }

    private static Button CreateCommandButton(string text, string commandPath)
    {
        var button = new Button { Text = text };
        // The button runs the bound command on click and follows the command's CanExecute for its
        // enabled state.
        button.SetBinding(Button.CommandProperty, new Binding(commandPath));
        return button;
    }

    private static CollectionView CreateChunkList()
    {
        var chunkList = new CollectionView();
        // No ItemTemplate is set, so each item in Chunks is shown in its plain string form.
        chunkList.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(LessonItemWrapper.Chunks)));
        return chunkList;
    }
}

/*
 * Builds, entirely in code, one row layout: a grid with a label showing DisplayName and two
 * pickers whose item lists and selections bind to properties of the row's binding context.
 */
using Microsoft.Maui.Storage;
using RenraVel.Services;
using RenraVel.ViewModels;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using Microsoft.Maui.Controls;

namespace RenraVel.Views;

public partial class ImportLessonPage : ContentPage, IQueryAttributable
{
    private sealed partial class SpeakerRowTemplate
    {
        /// <summary>
        /// Each call creates a fresh set of controls and returns the grid typed as object.
        /// </summary>
        internal object LoadDataTemplate()
        {
            Label label = new Label();
            Grid.SetColumn(label, 0);
            label.SetBinding(Label.TextProperty, new Binding("DisplayName"));
            label.VerticalOptions = LayoutOptions.Center;
            label.Margin = new Thickness(0.0, 0.0, 12.0, 0.0);

            Picker picker1 = new Picker(); // TargetVoicePicker
            Grid.SetColumn(picker1, 1);
            picker1.SetBinding(Picker.ItemsSourceProperty, new Binding("TargetVoices"));
            picker1.ItemDisplayBinding = new Binding("Display");
            // TwoWay binding writes the user's choice back to SelectedTargetVoice, not just reads
            // it.
            picker1.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedTargetVoice", BindingMode.TwoWay));

            Picker picker2 = new Picker(); // NativeVoicePicker
            Grid.SetColumn(picker2, 2);
            picker2.SetBinding(Picker.ItemsSourceProperty, new Binding("NativeVoices"));
            picker2.ItemDisplayBinding = new Binding("Display");
            picker2.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedNativeVoice", BindingMode.TwoWay));

            // The Auto column fits the label, and the two Star columns split the remaining width
            // equally between the pickers.
            Grid grid = new Grid()
            {
                Padding = new Thickness(8.0),
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star))
            };
            // Column placement comes from the earlier Grid.SetColumn calls, not from the order
            // children are added.
            grid.Children.Add(label);
            grid.Children.Add(picker1);
            grid.Children.Add(picker2);
            return (object)grid;
        }
    }
}

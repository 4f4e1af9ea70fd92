/*
 * A row of string choices whose current choice is exposed as a two-way bindable SelectedItem.
 * ItemSelectedCommand sets SelectedItem to the string it is given, and the change callback then
 * regenerates the children of ButtonContainer from ItemsSource so they are rebuilt after each new
 * selection.
 */
using System.Windows.Input;

namespace RenraVel.Views;

public partial class SegmentedButtonGroup : ContentView
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<string>), typeof(SegmentedButtonGroup));

    /// <summary>
    /// Two-way by default, so a choice made through the command is written back to whatever
    /// SelectedItem is bound to.
    /// </summary>
    public static readonly BindableProperty SelectedItemProperty =
        BindableProperty.Create(nameof(SelectedItem), typeof(string), typeof(SegmentedButtonGroup), defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSelectedItemChanged);

    public IEnumerable<string> ItemsSource
    {
        get => (IEnumerable<string>)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public string SelectedItem
    {
        get => (string)GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public ICommand ItemSelectedCommand { get; }

    public SegmentedButtonGroup()
    {
        InitializeComponent();

        ItemSelectedCommand = new Command<string>(item =>
        {
            SelectedItem = item;
        });
    }

    private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is SegmentedButtonGroup control)
        {
            control.OnPropertyChanged(nameof(SelectedItem));

            // With no ItemsSource the buttons are left as they are.
            if (control.ItemsSource is not null)
            {
                // Setting the same source again would not count as a change, so clearing it to
                // null first forces BindableLayout to rebuild every child.
                BindableLayout.SetItemsSource(control.ButtonContainer, null);
                BindableLayout.SetItemsSource(control.ButtonContainer, control.ItemsSource);
            }
        }
    }
}

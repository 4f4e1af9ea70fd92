// Stands in for APES.MAUI (context menus): a content view holding menu items; a tap on an item runs its command.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

[assembly: XmlnsDefinition("http://apes.ge", "APES.MAUI")]

namespace APES.MAUI
{
    public static class ContextMenuAppBuilderExtensions
    {
        /// <summary>Nothing to register: the menu needs no handler here.</summary>
        public static MauiAppBuilder ConfigureContextMenuContainer(this MauiAppBuilder builder) => builder;
    }

    /// <summary>Shows its content; <see cref="MenuItems"/> is the menu a tap (or right click) would open.</summary>
    public class ContextMenuContainer : ContentView
    {
        public static readonly BindableProperty MenuItemsProperty =
            BindableProperty.Create(nameof(MenuItems), typeof(ObservableCollection<ContextMenuItem>), typeof(ContextMenuContainer),
                defaultValueCreator: b => ((ContextMenuContainer)b).NewItems(),
                propertyChanged: (b, _, _) => ((ContextMenuContainer)b).AdoptAll());

        public ObservableCollection<ContextMenuItem> MenuItems
        {
            get => (ObservableCollection<ContextMenuItem>)GetValue(MenuItemsProperty);
            set => SetValue(MenuItemsProperty, value);
        }

        private ObservableCollection<ContextMenuItem> NewItems()
        {
            var items = new ObservableCollection<ContextMenuItem>();
            items.CollectionChanged += OnItemsChanged;
            return items;
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (ContextMenuItem item in e.NewItems ?? Array.Empty<ContextMenuItem>())
                Adopt(item);
        }

        private void AdoptAll()
        {
            if (MenuItems == null)
                return;
            MenuItems.CollectionChanged -= OnItemsChanged;
            MenuItems.CollectionChanged += OnItemsChanged;
            foreach (var item in MenuItems)
                Adopt(item);
        }

        // Items share the container's binding context, as its children do.
        private void Adopt(ContextMenuItem item)
        {
            item.Parent = this;
            SetInheritedBindingContext(item, BindingContext);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var item in MenuItems)
                SetInheritedBindingContext(item, BindingContext);
        }
    }

    /// <summary>One entry of a context menu: a tap runs <see cref="Command"/> with <see cref="CommandParameter"/> (the host does that).</summary>
    public class ContextMenuItem : Element
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ContextMenuItem));
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ContextMenuItem));
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ContextMenuItem));
        public static readonly BindableProperty IsEnabledProperty =
            BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(ContextMenuItem), true);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }
    }
}

// The app names this namespace in a `using` line but calls nothing from it.
namespace APES.Models { internal static class NamespaceMarker { } }

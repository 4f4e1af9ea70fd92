// Stands in for CommunityToolkit.Maui (popups and the builder call): a popup is shown as a modal page.
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui
{
    public static class ToolkitAppBuilderExtensions
    {
        /// <summary>Nothing to register: popups need no handler here.</summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    /// <summary>How a popup that was closed without a result value went away.</summary>
    public interface IPopupResult
    {
        bool WasDismissedByTappingOutsideOfPopup { get; }
    }

    internal sealed class PopupResult : IPopupResult
    {
        public PopupResult(bool dismissed) => WasDismissedByTappingOutsideOfPopup = dismissed;
        public bool WasDismissedByTappingOutsideOfPopup { get; }
    }
}

namespace CommunityToolkit.Maui.Views
{
    /// <summary>
    /// A view that <c>ShowPopupAsync</c> shows on a modal <see cref="PopupPage"/> until
    /// <see cref="CloseAsync(object, CancellationToken)"/> is called or it is dismissed.
    /// </summary>
    public class Popup : ContentView
    {
        public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
            BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

        private Page _owner;
        private PopupPage _page;
        private TaskCompletionSource<object> _shown;

        public bool CanBeDismissedByTappingOutsideOfPopup
        {
            get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
            set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
        }

        /// <summary>Raised once the popup's page is gone.</summary>
        public event EventHandler<IPopupResult> Closed;

        public Task CloseAsync(CancellationToken token = default) => CloseCoreAsync(null, false, popPage: true);

        /// <summary>Closes the popup; <c>ShowPopupAsync</c> then completes with <paramref name="result"/>.</summary>
        public Task CloseAsync(object result, CancellationToken token = default) => CloseCoreAsync(result, false, popPage: true);

        internal async Task<object> ShowAsync(Page owner)
        {
            if (_shown != null)
                throw new InvalidOperationException("The popup is already shown.");

            _owner = owner;
            _page = new PopupPage(this);
            _shown = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            var shown = _shown.Task;

            if (owner.Window != null)
                owner.Window.ModalPopped += OnModalPopped;

            await owner.Navigation.PushModalAsync(_page, false);
            return await shown;
        }

        /// <summary>What tapping outside does: closes the popup when it allows that.</summary>
        internal bool DismissFromOutside()
        {
            if (!CanBeDismissedByTappingOutsideOfPopup)
                return false;
            _ = CloseCoreAsync(null, true, popPage: true);
            return true;
        }

        private void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            // Popped by someone else (e.g. a back navigation): counts as dismissed.
            if (e.Modal == _page)
                _ = CloseCoreAsync(null, true, popPage: false);
        }

        private async Task CloseCoreAsync(object result, bool dismissed, bool popPage)
        {
            var owner = _owner;
            var page = _page;
            var shown = _shown;
            if (shown == null)
                return;
            _owner = null;
            _page = null;
            _shown = null;

            if (owner.Window != null)
                owner.Window.ModalPopped -= OnModalPopped;

            if (popPage && owner.Navigation.ModalStack.LastOrDefault() == page)
                await owner.Navigation.PopModalAsync(false);
            page.Content = null;

            Closed?.Invoke(this, new PopupResult(dismissed));
            shown.TrySetResult(result ?? new PopupResult(dismissed));
        }
    }

    /// <summary>The modal page that carries a shown popup as its content.</summary>
    public sealed class PopupPage : ContentPage
    {
        public PopupPage(Popup popup)
        {
            Popup = popup;
            Content = popup;
        }

        public Popup Popup { get; }

        /// <summary>Back (the host's "tap outside") dismisses the popup if it allows that; else it stays.</summary>
        protected override bool OnBackButtonPressed()
        {
            Popup.DismissFromOutside();
            return true;
        }
    }
}

namespace CommunityToolkit.Maui.Extensions
{
    public static class PopupExtensions
    {
        /// <summary>
        /// Shows <paramref name="popup"/> as a modal page and completes when it closes: with the value
        /// given to <c>CloseAsync(result)</c>, or else with an <see cref="IPopupResult"/> telling
        /// whether it was dismissed by tapping outside.
        /// </summary>
        public static Task<object> ShowPopupAsync(this Page page, Popup popup) => popup.ShowAsync(page);
    }
}

// The app names these namespaces in `using` lines but calls nothing from them.
namespace CommunityToolkit.Maui.Alerts { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Converters { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Core.Extensions { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Core.Primitives { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Media { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Storage { internal static class NamespaceMarker { } }

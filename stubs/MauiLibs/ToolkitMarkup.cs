// Stands in for CommunityToolkit.Maui.Markup: the app calls only the builder set-up (no fluent methods).
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui.Markup
{
    public static class MarkupAppBuilderExtensions
    {
        /// <summary>Nothing to register: the markup helpers are plain extension methods.</summary>
        public static MauiAppBuilder UseMauiCommunityToolkitMarkup(this MauiAppBuilder builder) => builder;
    }
}

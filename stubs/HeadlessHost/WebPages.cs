// Part of the headless host (stand-in for the app's Windows head, where WebView2 shows pages): a
// WebView whose source is one of the app's own files gets a document with its scripts running
// (AngleSharp with its JavaScript engine), is told it navigated, and answers EvaluateJavaScriptAsync
// from that document. Typing into it writes the text of its editable element, as a person would.
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Js;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace HeadlessHost;

public sealed class WebPage : IViewHandler
{
    private IDocument _document;

    public IMauiContext MauiContext { get; private set; }
    public object PlatformView => _document;
    public IView VirtualView { get; private set; }
    Microsoft.Maui.IElement IElementHandler.VirtualView => VirtualView;
    public bool HasContainer { get; set; }
    public object ContainerView => null;

    /// <summary>Loads the app file the view shows, once; pages from the web stay unloaded (no network here).</summary>
    public static void Attach(WebView view)
    {
        if (view.Handler != null || view.Source is not UrlWebViewSource { Url: { } url } || url.Contains("://"))
            return;
        var page = new WebPage();
        view.Handler = page;
        _ = page.LoadAsync(view, url);
    }

    private async Task LoadAsync(WebView view, string url)
    {
        string html;
        using (var file = new StreamReader(await FileSystem.OpenAppPackageFileAsync(url)))
            html = await file.ReadToEndAsync();
        var context = BrowsingContext.New(Configuration.Default.WithJs());
        _document = await context.OpenAsync(r => r.Content(html).Address("https://appdir/" + url));
        ((IWebViewController)view).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, view.Source, url, WebNavigationResult.Success));
    }

    /// <summary>The text of the element a person types into: the first editable one, else the body.</summary>
    public static string Text(WebView view) => Editable(view)?.TextContent;

    public static void Type(WebView view, string text)
    {
        var target = Editable(view) ?? throw new InvalidOperationException("the page is not loaded");
        target.TextContent = text;
    }

    private static AngleSharp.Dom.IElement Editable(WebView view)
        => (view.Handler as WebPage)?._document is { } d ? d.QuerySelector("[contenteditable]") ?? d.Body : null;

    public void Invoke(string command, object args = null)
    {
        if (args is EvaluateJavaScriptAsyncRequest request)
        {
            try { request.SetResult(_document?.ExecuteScript(request.Script)?.ToString()); }
            catch (Exception) { request.SetResult(null); }
        }
    }

    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
    public void SetVirtualView(Microsoft.Maui.IElement view) => VirtualView = (IView)view;
    public Microsoft.Maui.Graphics.Size GetDesiredSize(double widthConstraint, double heightConstraint) => new(widthConstraint, heightConstraint);
    public void PlatformArrange(Microsoft.Maui.Graphics.Rect frame) { }
    public void UpdateValue(string property) { }
    public void DisconnectHandler() => VirtualView = null;
}

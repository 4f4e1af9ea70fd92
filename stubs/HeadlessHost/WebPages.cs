// Part of the headless host (stand-in for the app's Windows head, where WebView2 shows pages): a
// WebView whose source is one of the app's own files gets a document with its scripts running
// (AngleSharp with its JavaScript engine), is told it navigated, and answers EvaluateJavaScriptAsync
// from that document. Typing into it writes the text of its editable element, as a person would.
// Inline html and static pages (.html) of the app's own server (127.0.0.1) load too; a page going to an app://
// address raises the view's Navigating (as WebView2 does), and `tap N TEXT` clicks the element showing TEXT.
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
    private string _html;

    public IMauiContext MauiContext { get; private set; }
    public object PlatformView => _document;
    public IView VirtualView { get; private set; }
    Microsoft.Maui.IElement IElementHandler.VirtualView => VirtualView;
    public bool HasContainer { get; set; }
    public object ContainerView => null;

    /// <summary>Loads the page the view shows, once; pages from the web other than 127.0.0.1's static .html stay unloaded (no network here; a page that acts, like a one-time ticket, is left to the person).</summary>
    public static void Attach(WebView view)
    {
        var url = (view.Source as UrlWebViewSource)?.Url;
        var inline = (view.Source as HtmlWebViewSource)?.Html;
        // A new html for the view is loaded anew, as a WebView does when its source changes.
        if (view.Handler is WebPage shown && inline != null && inline != shown._html)
            _ = shown.LoadAsync(view, url, shown._html = inline);
        if (view.Handler != null) return;
        if (inline == null && (url == null || url.Contains("://") && !(url.StartsWith("http://127.0.0.1") && new Uri(url).AbsolutePath.EndsWith(".html"))))
            return;
        var page = new WebPage { _html = inline };
        view.Handler = page;
        _ = page.LoadAsync(view, url, inline);
    }

    private async Task LoadAsync(WebView view, string url, string html)
    {
        if (html == null && url.StartsWith("http"))
            html = await new HttpClient().GetStringAsync(url);
        else if (html == null)
            using (var file = new StreamReader(await FileSystem.OpenAppPackageFileAsync(url)))
                html = await file.ReadToEndAsync();
        var context = BrowsingContext.New(Configuration.Default.WithJs().With(new AppLinks(this, view)));
        _document = await context.OpenAsync(r => r.Content(html).Address(url?.StartsWith("http") == true ? url : "https://appdir/" + url));
        // What AngleSharp lacks of a browser's page: no text can be selected here; the body's text as a reader sees it.
        _document.ExecuteScript("if(!window.getSelection)window.getSelection=function(){return {toString:function(){return '';}};};"
            + "if(document.body.innerText===undefined)Object.defineProperty(document.body,'innerText',{get:function(){var c=document.body.cloneNode(true);"
            + "c.querySelectorAll('script,style,[hidden]').forEach(function(e){e.remove();});return c.textContent.replace(/\\s+/g,' ').trim();}});");
        ((IWebViewController)view).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, view.Source, url, WebNavigationResult.Success));
    }

    /// <summary>The text of the element a person types into: the first editable one, else the body.</summary>
    public static string Text(WebView view)
    {
        if (Editable(view) is not { } shown) return null;
        if (shown is not AngleSharp.Html.Dom.IHtmlElement { TagName: "BODY" }) return shown.TextContent;
        // The body as a reader sees it: no scripts or styles, nothing hidden, spaces collapsed.
        var copy = (AngleSharp.Dom.IElement)shown.Clone(true);
        foreach (var e in copy.QuerySelectorAll("script, style, [hidden]").ToList()) e.Remove();
        return System.Text.RegularExpressions.Regex.Replace(copy.TextContent, @"\s+", " ").Trim();
    }

    public static void Type(WebView view, string text)
    {
        var target = Editable(view) ?? throw new InvalidOperationException("the page is not loaded");
        target.TextContent = text;
    }

    /// <summary>Clicks the innermost element whose text is <paramref name="text"/>, as a person taps a word.</summary>
    public static void Click(WebView view, string text)
    {
        var document = (view.Handler as WebPage)?._document ?? throw new InvalidOperationException("the page is not loaded");
        var target = document.All.LastOrDefault(e => e.TextContent.Trim() == text.Trim() && e is not AngleSharp.Html.Dom.IHtmlScriptElement)
            ?? throw new InvalidOperationException($"no \"{text}\" on the page");
        ((AngleSharp.Html.Dom.IHtmlElement)target).DoClick();
    }

    /// <summary>app:// addresses are the page calling the app: raised as Navigating, the page stays.</summary>
    private sealed class AppLinks(WebPage page, WebView view) : AngleSharp.Browser.INavigationHandler
    {
        public bool SupportsProtocol(string protocol) => protocol == "app";

        public Task<IDocument> NavigateAsync(AngleSharp.Io.DocumentRequest request, CancellationToken cancel)
        {
            var url = request.Target.Href;
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => ((IWebViewController)view).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, view.Source, url)));
            return Task.FromResult(page._document);
        }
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

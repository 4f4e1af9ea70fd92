/*
 * Hosts a note editor that runs inside a WebView and moves note content between the view model and
 * the page's JavaScript editor. Shell query parameters hand the view model its source table, uid
 * and lesson code, and OnAppearing loads the note. Content is pushed into the editor once the
 * WebView has navigated and its script reports ready, either as Delta JSON through a URI-encoded
 * call or as HTML through a Base64 call. Flags record what was last applied, so repeated loads do
 * not overwrite edits. Readback, link interception and speech of selected or whole text go through
 * the same script bridge.
 */
using RenraVel.ViewModels;
using System.Text.Json;

namespace RenraVel.Views;

public partial class UserNotePage : ContentPage, IQueryAttributable
{
    private readonly UserNoteViewModel _vm;
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Set only by WebView_Navigated; while it is false, TryApplyEditorContentAsync returns early
    /// and SetHtmlToEditorAsync stores its arguments in the pending fields.
    /// </summary>
    private bool _webReady;
    private string? _pendingDelta;
    private string? _pendingHtml;

    /// <summary>
    /// These record the delta and HTML last pushed to the editor, and the next apply is skipped
    /// when both still match.
    /// </summary>
    private bool _contentApplied;
    private string? _lastAppliedDelta;
    private string? _lastAppliedHtml;


    public UserNotePage(UserNoteViewModel vm)
    {
        InitializeComponent();

        BindingContext = vm;
        _vm = vm;
    }


    /// <summary>
    /// SourceTable and SourceUid must both be present, or nothing is passed on; LessonUid is
    /// optional and becomes null when absent. Each call replaces _cts with a new source.
    /// </summary>
    public async void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        _cts = new CancellationTokenSource();
        if (BindingContext is UserNoteViewModel _vm)
        {
            //保存先アプリケーションから渡されたパラメータ    

            var table = query.TryGetValue("SourceTable", out var t);
            var gotUid = query.TryGetValue("SourceUid", out var u);
            query.TryGetValue("LessonUid", out var lessonUid);
            if (!table || !gotUid) return;

            string? sourceTable = t != null ? t.ToString() : null;
            string? sourceUid = u != null ? u.ToString() : null;
            string? lessonCode = lessonUid != null ? lessonUid.ToString() : null;

            _vm.SetSource(sourceTable, sourceUid, lessonCode, _cts.Token);
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // VMが持っているDB値をセットしてLoadする
        await _vm.LoadAsync(CancellationToken.None);

        // WebViewが準備できていれば反映
        await TryApplyEditorContentAsync();
    }

    /// <summary>
    /// Called from both OnAppearing and WebView_Navigated, so whichever of the two runs later finds
    /// the WebView ready and the view model loaded.
    /// </summary>
    private async Task TryApplyEditorContentAsync()
    {
        if (!_webReady) return;

        var delta = _vm.DeltaJson;
        var html = _vm.HtmlSanitized;

        // 空ならスキップ
        if (string.IsNullOrWhiteSpace(delta) && string.IsNullOrWhiteSpace(html))
        {
            return;
        }

        // import しなくてもbefull編集済みが残っているので、適用済みを記録しないとロード毎に注入して編集が初期化される。
        if (_contentApplied &&
               string.Equals(_lastAppliedDelta, delta, StringComparison.Ordinal) &&
               string.Equals(_lastAppliedHtml, html, StringComparison.Ordinal))
        {
            return;
        }
        // まだ未適用、または前回と違う → 適用する
        await SetHtmlToEditorAsync(delta, html);
        // A non-null pending value means SetHtmlToEditorAsync deferred because the editor script
        // was not ready. The content is then not recorded as applied, so a later call tries again.
        if (_pendingDelta != null || _pendingHtml != null) return;
        _lastAppliedDelta = delta;  // ★ 記録
        _lastAppliedHtml = html;  // ★ 記録
        _contentApplied = true;
    }

    private async void WebView_Navigated(object sender, WebNavigatedEventArgs e)
    {
        _webReady = true;
        // Clearing the flag makes the next apply run even when the content matches the last one,
        // because the navigation has loaded the page anew.
        _contentApplied = false;

        await TryApplyEditorContentAsync();
    }

    private async Task<bool> IsEditorJsReadyAsync()
    {
        // The guard expression gives a falsy value instead of throwing when isEditorReady is not
        // defined, and only a result containing "true" counts as ready.
        var ready = await InvokeJsAsync("window.isEditorReady && window.isEditorReady()");
        return ready.Contains("true", StringComparison.OrdinalIgnoreCase);
    }

    public async Task SetHtmlToEditorAsync(string? deltaJson, string? htmlFallback = null)
    {
        // Deferral keeps only the latest arguments, and each later deferred call overwrites them.
        if (!_webReady)
        {
            _pendingDelta = deltaJson;
            _pendingHtml = htmlFallback;
            return;
        }

        if (!await IsEditorJsReadyAsync())
        {
            _pendingDelta = deltaJson;
            _pendingHtml = htmlFallback;
            return;
        }
        _pendingDelta = null;
        _pendingHtml = null;

        try
        {
            // HTML containing a table skips the delta path. Otherwise the delta is tried first,
            // and HTML is used only when that fails and is non-blank. Example: the delta call
            // fails and html is "<p>a</p>", so InjectHtmlAsync runs.
            if (htmlFallback?.Contains("<table", StringComparison.OrdinalIgnoreCase) == true)
            {
                await InjectHtmlAsync(htmlFallback);
                return;
            }

            var ok = await InjectDeltaAsync(deltaJson);
            if (ok || string.IsNullOrWhiteSpace(htmlFallback))
                return;

            await InjectHtmlAsync(htmlFallback);
        }
        catch (Exception)
        {
        }
    }

    private async Task<bool> InjectHtmlAsync(string? html)
    {
        var payload = html ?? string.Empty;
        // Base64 output contains only letters, digits, +, / and =, so quotes or line breaks in the
        // HTML cannot break the single-quoted script literal.
        var b64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(payload));

        // 関数の存在確認（旧版対策）
        var hasFunc = await InvokeJsAsync("JSON.stringify(typeof window.setHtmlBase64)");
        if (!hasFunc.Contains("function", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // 新版の関数だけ使う
        var r = await InvokeJsAsync($"window.setHtmlBase64('{b64}')");
        return r.Contains("ok", StringComparison.OrdinalIgnoreCase);
    }

    private async Task<bool> InjectDeltaAsync(string? deltaJson)
    {
        // Blank or unparsable delta text is replaced with an empty ops document, so the editor
        // receives valid JSON.
        var jsonText = string.IsNullOrWhiteSpace(deltaJson) ? "{\"ops\":[]}" : deltaJson!;
        try { using var _ = JsonDocument.Parse(jsonText); }
        catch { jsonText = "{\"ops\":[]}"; }

        var encoded = Uri.EscapeDataString(jsonText);
        var hasFn = await InvokeJsAsync("JSON.stringify(typeof window.setDeltaFromUri)");
        if (!hasFn.Contains("function", StringComparison.OrdinalIgnoreCase))
            return false;

        var r = await InvokeJsAsync($"window.setDeltaFromUri('{encoded}')");
        return string.Equals(r, "ok", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Runs the script on the main thread and turns a null result into an empty string, so callers
    /// can use Contains without a null check.
    /// </summary>
    private async Task<string> InvokeJsAsync(string script)
        => await MainThread.InvokeOnMainThreadAsync(() => webNote.EvaluateJavaScriptAsync(script)) ?? string.Empty;

    public async Task<string> GetDeltaJsonAsync()
    {
        var result = await webNote.EvaluateJavaScriptAsync("window.getDeltaJson();");
        return FromJsString(result);
    }

    public async Task<string> GetHtmlFromEditorAsync()
    {
        var result = await webNote.EvaluateJavaScriptAsync("window.getHtml();");
        return FromJsString(result);
    }

    /// <summary>
    /// A result already wrapped in double quotes is parsed as a JSON string, which decodes its
    /// escapes; otherwise it is wrapped in quotes first. For example, "x" with its quotes becomes
    /// x, and null or empty gives an empty string.
    /// </summary>
    public static string FromJsString(string jsResult)
    {
        if (string.IsNullOrEmpty(jsResult)) return string.Empty;
        if (jsResult.Length >= 2 && jsResult[0] == '"' && jsResult[^1] == '"')
            return JsonSerializer.Deserialize<string>(jsResult)!;
        return JsonSerializer.Deserialize<string>($"\"{jsResult}\"")!;
    }

    private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        var url = e.Url;
        // Navigation to these two URL prefixes is cancelled, so the WebView does not leave the
        // editor page.
        if (url.StartsWith("https://appdir/")) { e.Cancel = true; return; }
        if (url.StartsWith("selectedtext:")) { e.Cancel = true; return; }
    }

    private void Log(string msg)
        => Helpers.LogHelper.Info($"{DateTime.Now:HH:mm:ss.fff} [UserNotePage] {msg}");


    private async void OnSpeakClicked(object sender, EventArgs e)
    {
        // The current selection is spoken when it is non-empty, otherwise the whole body text;
        // nothing is spoken when both are empty.
        var text = await EvalueJsSelection(webNote);
        if (string.IsNullOrEmpty(text)) text = await EvalueJsInnerText(webNote);
        if (string.IsNullOrEmpty(text)) return;
        await _vm.SpeakAsync(text);
    }

    private async Task<string> EvalueJsSelection(WebView source)
    {
        string js = @"window.getSelection().toString().trim()";
        return await EvalueJs(source, js);
    }

    private async Task<string> EvalueJsInnerText(WebView source)
    {
        string js = @"document.body.innerText";
        var text = await EvalueJs(source, js);
        return text;
    }
    private async Task<string> EvalueJs(WebView source, string js)
    {
        return await source.EvaluateJavaScriptAsync(js);
    }


}

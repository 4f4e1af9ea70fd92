using CommunityToolkit.Mvvm.Messaging;
using Zalrator.Contracts.Shared;
using RenraVel.Helpers;
using RenraVel.Messages;
using RenraVel.Services.Remote;
using RenraVel.ViewModels;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using System.Collections.Specialized;
using System.Text;
using System.Text.Json;
using System.Web;

namespace RenraVel.Views;

public partial class ReadingPage : ContentPage
{
    private readonly ILexemeGradeApiClient _lexemeGradeApi;

    LessonItemViewModel _vm;
    private string _lessonUid;
    /// <summary>
    /// Replaced on each lookup. An older lookup that finishes late sees its token cancelled and
    /// stops before overwriting the newer result.
    /// </summary>
    private CancellationTokenSource? _lookupCts;
    private bool _webReady;
    private string _root;

    /// <summary>
    /// Together with _isSpeaking, this makes a second Speak press cancel a running multi-part
    /// reading instead of starting another.
    /// </summary>
    private CancellationTokenSource? _speakCts;
    private bool _isSpeaking = false;

    private readonly TaskCompletionSource<bool> _webReadyTcs = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private List<int> _pendingMaskGrades = [];
    public ReadingPage(LessonItemViewModel vm, ILexemeGradeApiClient lexemeGradeApi)
    {
        InitializeComponent();
        BindingContext = vm;
        _vm = vm;
        _lexemeGradeApi = lexemeGradeApi;

        RegisterGradeMessage();
    }

    public void RegisterGradeMessage()
    {
        // The constructor and OnAppearing both call this, and the toolkit throws if the same
        // recipient registers twice for one message type.
        if (WeakReferenceMessenger.Default.IsRegistered<LexemeGradeChangedMessage>(this))
            return;
        WeakReferenceMessenger.Default.Register<LexemeGradeChangedMessage>(this, async void (_, msg) =>
        {
            // The empty catch keeps an exception in this async void lambda from escaping to the UI
            // context. The ?.() calls do nothing when the page has not defined the functions.
            try
            {
                // Serializing turns the key into a quoted, escaped JavaScript string literal, so
                // 達する becomes "達する".
                var keyLiteral = System.Text.Json.JsonSerializer.Serialize(msg.LexemeKey);
                await webContext.EvaluateJavaScriptAsync($"window.__setOneGrade?.({keyLiteral}, {msg.Grade});");
                await webContext.EvaluateJavaScriptAsync($"window.__setCurrentGrade?.({msg.Grade});");
            }
            catch
            {

            }
        });
    }
    private Task WaitWebReadyAsync() => _webReadyTcs.Task;

    public void CleanupMessenger()
    { 
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }

    async void OnNavigating(object? sender, WebNavigatingEventArgs e)
    {
        var url = e.Url;
        if (url == null)
            return;
        if (!url.StartsWith("app://", StringComparison.OrdinalIgnoreCase))
            return;

        Uri uri = new Uri(url);
        NameValueCollection qs = HttpUtility.ParseQueryString(uri.Query);
        // app://ready
        if (url.StartsWith("app://ready", StringComparison.OrdinalIgnoreCase))
        {
            // Marks the page ready, then pushes the SRS grade map and any mask grades chosen
            // before load.
            e.Cancel = true;
            _webReady = true;
            SetSrsMap();
            ApplyMaskGradesAsync();
            return;
        }
        // app://lookup?text=...&s=..&e=..&key=..&base=..
        if (url.StartsWith("app://lookup", StringComparison.OrdinalIgnoreCase))
        {
            e.Cancel = true;

            // Cancels the previous lookup's token. The token is checked only after the awaited
            // calls, so work already in flight still runs.
            _lookupCts?.Cancel();
            _lookupCts = new CancellationTokenSource();
            var ct = _lookupCts.Token;

            string text = HttpUtility.UrlDecode(qs["text"] ?? "") ?? "";
            int s = int.TryParse(qs["s"], out var vs) ? vs : 0;
            int eIdx = int.TryParse(qs["e"], out var ve) ? ve : 0;
            string luKey = qs["key"] ?? "";        // 基本lexemeキー（検索のキー）
            string baseForm = qs["base"] ?? "";    // 例：達する
            string? reading = qs["reading"];
            string? pos = qs["pos"];
            string lessonItemUid = HttpUtility.UrlDecode(qs["lessonItemUid"] ?? "") ?? "";

            if (string.IsNullOrEmpty(text))
                return;

            // A 📢 marker means multi-line text. The marker is stripped, and both automatic speech
            // and the dictionary push are skipped.
            bool isMultiLines = text.Contains("📢");
            if (isMultiLines)
                text = text.Replace("📢", "");
            await Clipboard.SetTextAsync(text);

            if (_vm.CheckedAudio && !isMultiLines)
                await _vm.SpeakAsync(text);

            // Looks up the dictionary base form when the page sends one, for example 達する for a
            // conjugated surface, and otherwise the tapped text.
            var query = !string.IsNullOrWhiteSpace(baseForm) ? baseForm : text;

            var entry = await _vm.LookupAndShowAsync(query, showDict: _vm.CheckedDict, s: s, e: eIdx);
            if (ct.IsCancellationRequested) return;

            if (_vm.CheckedDict && !isMultiLines)
            {
                // Clears the native text first so the previous entry's translation is not shown
                // while the new one loads.
                await webContext.EvaluateJavaScriptAsync("window.__setEntryNative('');");
                var json = System.Text.Json.JsonSerializer.Serialize(entry);
                // Base64 lets the JSON sit inside a single-quoted JavaScript literal without
                // escaping quotes or newlines.
                var b64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
                await webContext.EvaluateJavaScriptAsync($"window.__setEntryB64('{b64}');");
            }
            // A lexeme with no recorded grade is shown as grade 0.
            var lg = _vm.TryGetGrade(entry.LexemeKey, out var tmpG) ? tmpG : 0;
            await webContext.EvaluateJavaScriptAsync($"window.__setCurrentGrade({(lg)});");

            // Falls back to the tapped text when the entry has no surface form.
            var native = await _vm.TryGetNativeAsync(lessonItemUid, entry.LexemeKey, entry.Surface ?? text);
            if (ct.IsCancellationRequested) return;
            var nativeLiteral = JsonSerializer.Serialize(native ?? "");
            await webContext.EvaluateJavaScriptAsync($"window.__setEntryNative({nativeLiteral});");

            return;
        }

        if (url.StartsWith("app://ai-lookup", StringComparison.OrdinalIgnoreCase))
        {
            // Unlike lookup, this branch uses no cancellation token, so overlapping AI lookups all
            // run to the end.
            e.Cancel = true;

            string text = HttpUtility.UrlDecode(qs["text"] ?? "") ?? "";
            string luKey = HttpUtility.UrlDecode(qs["key"] ?? "") ?? "";
            string lessonItemUid = HttpUtility.UrlDecode(qs["lessonItemUid"] ?? "") ?? "";

            await _vm.AiLookupFromReadingAsync(
                lessonItemUid,
                text,
                luKey);

            return;
        }

        if (url.StartsWith("app://setGrade", StringComparison.OrdinalIgnoreCase))
        {
            e.Cancel = true;

            var lessonItemUid = HttpUtility.UrlDecode(qs["key"] ?? "") ?? "";
            var text = HttpUtility.UrlDecode(qs["text"] ?? "") ?? "";
            // A missing or non-numeric g parses to 0, which the range check below rejects. For
            // example, g=3 passes and g=abc is ignored.
            var grade = int.TryParse(qs["g"], out var tmp) ? tmp : 0;   // 1..4

            if (!string.IsNullOrWhiteSpace (lessonItemUid) && grade > 0 && grade <= 9)
            {
                // _lessonUid holds the value set by the last SetSrsMap run.
                await _vm.SetGradeAsync(lessonItemUid, grade, _lessonUid, text);
                await webContext.EvaluateJavaScriptAsync($"window.__setCurrentGrade({(grade)});");
                var keyLiteral = JsonSerializer.Serialize(lessonItemUid);
                await webContext.EvaluateJavaScriptAsync($"window.__setOneGrade({keyLiteral}, {grade});");
                // This page is itself registered, so its own handler also receives the message and
                // repeats the two grade calls above.
                WeakReferenceMessenger.Default.Send(new LexemeGradeChangedMessage(lessonItemUid, grade));
            }
            return;
        }

        if (url.StartsWith("app://speak", StringComparison.OrdinalIgnoreCase))
        {
            e.Cancel = true;
            var data = HttpUtility.UrlDecode(qs["text"] ?? "") ?? "";
            var lessonItemUid = HttpUtility.UrlDecode(qs["lessonItemUid"] ?? "") ?? "";
            if (!string.IsNullOrWhiteSpace(data))
            {
                // Speaks first, then copies the text, so the clipboard is updated only after
                // speech returns.
                await _vm.SpeakAsync(data, lessonItemUid);
                await Clipboard.SetTextAsync(data);
            }
            return;
        }

        if (url.StartsWith("app://saveSense", StringComparison.OrdinalIgnoreCase))
        {
            e.Cancel = true;
            var json = HttpUtility.UrlDecode(qs["json"] ?? "") ?? "";
            if (!string.IsNullOrWhiteSpace(json))
            {
                // Case-insensitive matching lets camelCase properties from the page bind to the
                // DTO. A JSON null gives a null dto, which is skipped.
                var dto = System.Text.Json.JsonSerializer.Deserialize<SaveSenseDto>(
                    json,
                    new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                if (dto != null)
                    await _vm.SaveSenseAsync(dto);
            }
            return;
        }

    }

    async void OnNavigated(object? sender, WebNavigatedEventArgs e)
    {
        // Reapplies the saved kana setting after every load, because freshly loaded content does
        // not carry the native choice.
        await ApplyRubyKanaAsync(AppSettings.ShowKana);
    }

    async Task SetSrsMap()
    {
        try
        {
            if (_vm.CurrentLesson == null)
                return;

            _lessonUid = _vm.CurrentLesson.LessonUid;
            var global = AppSettings.GlobalColor;
            var res = await _lexemeGradeApi.GetSrsMapByLessonAsync(_lessonUid, global, CancellationToken.None);
            if (res == null)
                return;
            var js = System.Text.Json.JsonSerializer.Serialize(res.Grades);
            await webContext.EvaluateJavaScriptAsync($"window.__setSrsMap({js});");
            await _vm.SetLessonGradeMap(res.Grades);
            await _vm.CheckMaskAsync();
        }
        catch(Exception ex)
        {
            LogHelper.Error("ReadingPage WebView_Navigated:\n" + ex.Message);
        }
    }

    async void OnSpeakClicked(object sender, EventArgs e)
    {
        // Uses the selection first and falls back to the whole body text, which is cut at the
        // first 📢. Only a selection can therefore still contain markers.
        var text = await EvalueJsSelection(webContext);
        if (string.IsNullOrEmpty(text))
            text = await EvalueJsInnerText(webContext);
        if (string.IsNullOrEmpty(text))
            return;
        if (!text.Contains("📢"))
        {
            await _vm.SpeakAsync(text);
        }
        else
        {
            // For example, "A📢B" is spoken as "A" then "B".
            var texts = text.Split("📢");
            await SpeakAsync(texts);
        }
        // The copied text has the markers removed.
        await Clipboard.SetTextAsync(text.Replace("📢", ""));
    }

    async void OnLookupClicked(object sender, EventArgs e)
    {
        var text = await EvalueJsSelection(webContext);

        // This button always asks for the dictionary view, whatever the CheckedDict setting.
        var data = await _vm.LookupAndShowAsync(text, showDict: true);
        var json = System.Text.Json.JsonSerializer.Serialize(data);
        var b64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
        await webContext.EvaluateJavaScriptAsync($"window.__setEntryB64('{b64}');");
    }

    /// <summary>
    /// Speaks the pieces one after another. A call made while speaking only cancels the running
    /// sequence and returns. Cancellation is checked between pieces, so the current piece finishes.
    /// The finally block clears the flag and token so the next call starts fresh.
    /// </summary>
    async Task SpeakAsync(string[] texts)
    {
        if (_isSpeaking)
        {
            _speakCts?.Cancel();
            return;
        }

        try
        {
            _isSpeaking = true;

            _speakCts = new CancellationTokenSource();

            foreach (var text in texts)
            {
                _speakCts.Token.ThrowIfCancellationRequested();
                await _vm.SpeakAsync(text);
            }
        }
        catch (OperationCanceledException)
        {
            return;
        }
        finally
        {
            _isSpeaking = false;
            _speakCts?.Dispose();
            _speakCts = null;
        }
    }

    async Task<string> EvalueJsSelection(WebView source)
    {
        var js = @"window.getSelection().toString().trim()";
        return await EvalueJs(source, js);
    }
    async Task<string> EvalueJsInnerText(WebView source)
    {
        var js = @"document.body.innerText";
        var text = await EvalueJs(source, js);
        // Keeps only the text before the first marker, so "Hello📢World" becomes "Hello".
        if (text.Contains("📢"))
            text = text.Substring(0, text.IndexOf("📢"));
        return text;
    }
    async Task<string> EvalueJs(WebView source, string js)
    {
        // Removes literal backslash-n sequences from the evaluated result.
        return (await source.EvaluateJavaScriptAsync(js)).Replace("\\n", "");
    }

    async protected override void OnAppearing()
    {

        base.OnAppearing();
        RegisterGradeMessage();
        // Width and Height are -1 before the first layout. OnSizeAllocated sets the layout later
        // in that case.
        if (Width == -1 || Height == -1)
            return;
        // Wider than 520 counts as landscape even in portrait, so a 600 by 900 page uses the
        // landscape layout.
        bool isLandscape = Width > Height || Width > 520;
        UpdateGradeLayout(isLandscape);
    }
    async protected override void OnDisappearing()
    {
        base.OnDisappearing();
        if (_isSpeaking)
        {
            // Stops a multi-part reading between pieces when the page is hidden.
            _speakCts?.Cancel();
        }
        // Unregistering here stops grade change messages while hidden; OnAppearing registers again.
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        bool isLandscape = width > height || width > 520;
        UpdateGradeLayout(isLandscape);
    }

    /// <summary>
    /// Moves the grade grid and explanation grid between rows (and columns for the grade grid) so
    /// the grade controls sit beside the text in landscape and below it in portrait.
    /// </summary>
    public void UpdateGradeLayout(bool isLandscape)
    {
        if (isLandscape)
        {
            // 横画面：Row=0 に Grid が来るように
            Grid.SetRow(grdGrade, 0);
            Grid.SetColumn(grdGrade, 8);

            Grid.SetRow(grdExplanation, 1);

        }
        else
        {
            // 縦画面：Row=1 に Grid が来るように
            Grid.SetRow(grdGrade, 1);
            Grid.SetColumn(grdGrade, 0);

            Grid.SetRow(grdExplanation, 2);

        }
    }

    async void OnShowKanaChanged(object? sender, CheckedChangedEventArgs e)
    {
        // Broadcasts the new kana setting to other listeners, then applies it to this page.
        WeakReferenceMessenger.Default.Send(new ShowKanaChangedMessage(e.Value));
        await ApplyRubyKanaAsync(e.Value);
    }

    async Task ApplyRubyKanaAsync(bool show)
    {
        var js = "window.setRubyKanaVisible && window.setRubyKanaVisible("
                 + (show ? "true" : "false")
                 + ");";
        await webContext.EvaluateJavaScriptAsync(js);
    }

    async void OnMaskGradeChanged(object? sender, CheckedChangedEventArgs e)
    {
        // Rebuilds the list from the four checkboxes, Again=1 to Easy=4. Checking Hard and Easy
        // gives [2,4]. The list is broadcast even before the page is ready.
        _pendingMaskGrades = [];
        if (ChkAgain.IsChecked)
            _pendingMaskGrades.Add(1);
        if (ChkHard.IsChecked)
            _pendingMaskGrades.Add(2);
        if (ChkGood.IsChecked)
            _pendingMaskGrades.Add(3);
        if (ChkEasy.IsChecked)
            _pendingMaskGrades.Add(4);

        if (_webReady)
            await ApplyMaskGradesAsync();

        WeakReferenceMessenger.Default.Send(new MaskGradesChangedMessage(_pendingMaskGrades));
    }


    /// <summary>
    /// Sends the first-letter option before the grade list, so [2,4] becomes
    /// window.setMaskGrades?.([2,4]);. If either call throws, both are retried once after 80 ms,
    /// and a second failure propagates.
    /// </summary>
    async Task ApplyMaskGradesAsync()
    {
        if (!_webReady)
            return;

        var arrLiteral = System.Text.Json.JsonSerializer.Serialize(_pendingMaskGrades);
        var firstLiteral = System.Text.Json.JsonSerializer.Serialize(AppSettings.MaskBlankShowFirstLetter);
        string js1 = $"window.setMaskOptions?.({firstLiteral});";
        var js = $"window.setMaskGrades?.({arrLiteral});";

        try
        {
            await webContext.EvaluateJavaScriptAsync(js1);
            await webContext.EvaluateJavaScriptAsync(js);
        }
        catch
        {
            await Task.Delay(80);
            await webContext.EvaluateJavaScriptAsync(js1);
            await webContext.EvaluateJavaScriptAsync(js);
        }
    }
}

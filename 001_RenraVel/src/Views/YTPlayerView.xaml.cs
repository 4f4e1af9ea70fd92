using System.Text.Json;
using System.Threading;
using Zalrator.Contracts.Shared;
using RenraVel.Helpers;
using RenraVel.Messages;
using RenraVel.Services.Remote;
using CommunityToolkit.Mvvm.Messaging;
using System.Text;
using RenraVel.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;

namespace RenraVel.Views;

public partial class YTPlayerView : ContentView
{
    /// <summary>
    /// Used only by SetSrsMap, to fetch the per-lesson grade map once the page reports it is ready.
    /// </summary>
    private readonly ILexemeGradeApiClient _lexemeGradeApi;
    private readonly TaskCompletionSource _viewReadyTcs = new();
    /// <summary>
    /// Scripts waiting for the page, sent first in, first out. Both enqueueing and the flush lock
    /// on this queue, because message handlers can add scripts while a flush is draining it.
    /// </summary>
    private readonly Queue<string> _pendingJs = new();
    /// <summary>
    /// Single-slot gate so only one flush drains the queue at a time. Direct evaluations in
    /// TryEvaluateOrQueueAsync do not take it.
    /// </summary>
    private readonly SemaphoreSlim _injectLock = new(1, 1);


    private string? _lessonUid = null;
    /// <summary>目前活動的查詢取消來源（連點時取消舊的）</summary>
    private CancellationTokenSource? _lookupCts;

    /// <summary>
    /// Kept after BuildPayloadAsync so OnWebNavigated can send the same payload again once the
    /// reloaded page finishes navigating.
    /// </summary>
    private object? _cuesPayload;
    private bool _webReady;

    /// <summary>
    /// Lifetime of the current page. Its token aborts a running flush; it is cancelled and nulled
    /// on disappearing and created again lazily.
    /// </summary>
    private CancellationTokenSource? _pageCts;
    private LessonItemViewModel _vm;

    /// <summary>
    /// Rebuilt from the settings on every ApplyMaskGradesAsync call.
    /// </summary>
    private List<int> _pendingMaskGrades = new();

    public YTPlayerView(LessonItemViewModel vm, ILexemeGradeApiClient lexemeGradeApi)
    {
        InitializeComponent();
        BindingContext = vm;
        _vm = vm;
        _lexemeGradeApi = lexemeGradeApi;
        // The view model sends its scripts through the same ready-or-queue path as the view's own
        // scripts.
        _vm.JsRequested += OnJsRequested;
        RegisterMessenger();
    }

    /// <summary>
    /// Registers the message handlers; the host calls it again when it shows the view after
    /// CleanupMessenger.
    /// </summary>
    public void RegisterMessenger()
    {
        // Evaluates straight away, without the queue, and swallows errors. If the page is not
        // loaded, this grade update is simply lost.
        WeakReferenceMessenger.Default.Register<LexemeGradeChangedMessage>(this, async (_, msg) =>
        {
            // 更新目前查詢的詞條等級與介面
            try
            {
                var grade = msg.Grade;
                // Serializing the key gives a quoted, escaped JavaScript string literal, so keys
                // containing quotes cannot break the script.
                var keyJson = JsonSerializer.Serialize(msg.LexemeKey);
                await webPlayer.EvaluateJavaScriptAsync($"window.__setCurrentGrade({grade});");
                await webPlayer.EvaluateJavaScriptAsync($"window.__setOneGrade({keyJson}, {grade});");
            }
            catch { }
        });
        WeakReferenceMessenger.Default.Register<MaskGradesChangedMessage>(this, async (_, msg) =>
        {
            // Options go before grades through the queued path, so if the page is not ready both
            // are queued and later run in that same order.
            var maskOptJs = $"window.setMaskOptions?.({JsonSerializer.Serialize(new { blankShowFirstLetter = AppSettings.MaskBlankShowFirstLetter })});";
            await SafeEvalOrQueueAsync(maskOptJs);
            var js = $"window.setMaskGrades?.({JsonSerializer.Serialize(msg.Grades)});";
            await SafeEvalOrQueueAsync(js);
        });

        // Kana visibility goes straight to the page, with neither the queue nor a catch around it.
        WeakReferenceMessenger.Default.Register<ShowKanaChangedMessage>(this, async (_, m) =>
        {
            await ApplyRubyKanaAsync(m.Value);
        });


    }

    private async Task ApplyRubyKanaAsync(bool show)
    {
        // The && guard makes the call do nothing when the page has not defined the function yet.
        var js = $"window.setRubyKanaVisible && window.setRubyKanaVisible({(show ? "true" : "false")});";
        await webPlayer.EvaluateJavaScriptAsync(js);
    }


    /// <summary>
    /// Handlers are registered by RegisterMessenger (first from the constructor), so the host must
    /// call this when it hides or discards the view to stop them from running.
    /// </summary>
    public void CleanupMessenger()
    {
        // Removes all three registrations made for this instance.
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }

    private async Task OnJsRequested(string js)
    {
        await SafeEvalOrQueueAsync(js);
    }

    private void EnqueueJs(string js)
    {
        // Locked because a flush may be dequeuing at the same moment.
        lock (_pendingJs) _pendingJs.Enqueue(js);
    }

    public async Task UpdateVideoAsync(LessonWrapper lesson)
    {

        // A null lesson or a blank video id leaves the current page untouched.
        if (lesson is null) return;

        var videoId = lesson.VideoId;
        if (string.IsNullOrWhiteSpace(videoId)) return;

        // 如果還沒抓 cues，才去下載（repeat 重跑會走 cache）
        var cues = await _vm.GetCues(videoId);

        // The payload is built before switching to the main thread; only the reload and the first
        // send run there.
        await BuildPayloadAsync(lesson, cues);

        // Setting Source does not reset _webReady, so the immediate send below may be evaluated
        // against the old page. If that fails it is queued.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // 換影片會換 iframe id，必須重新 load
            var newSrc = $"{AppSettings.WebBaseUrl}yt_player.html?v={DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
            (webPlayer).Source = newSrc; // 重新載 HTML（OnWebNavigated 會補送 payload）

            // 同時也立即送一次：可減少「看到空白」的時間
            var json = JsonSerializer.Serialize(_cuesPayload);
            // Base64 of the UTF-8 JSON fits inside a single-quoted JavaScript literal, whatever
            // quotes or non-ASCII subtitle text the JSON holds.
            var b64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
            await SafeEvalOrQueueAsync($"window.__load64('{b64}')");
        });
    }

    private async Task BuildPayloadAsync(LessonWrapper lesson, IEnumerable<Cue2> cues)
    {
        // With no cues, a single placeholder cue is used so the page still gets something to show.
        cues ??= DemoCues();
        var cueList  = cues.ToList();

        // Translations are matched to cues by position.
        var zhList = await _vm.TranlateSubtitle(lesson.LessonUid, cueList.Select(c => c.Text).ToList());

        var zhListSafe = zhList;

        var sourceTexts = cueList.Select(c => c.Text).ToList();

        var tokenLists = new List<List<OverlayTokenDto>>();
        foreach (var sourceText in sourceTexts)
        {
            var segs = _vm.GetTokens(sourceText);
            tokenLists.Add(BuildOverlayTokens(sourceText, segs));
        }

        // Cue ids start at 1. A cue with no matching translation gets an empty text_zh; for
        // example 3 cues with 2 translations leave the third empty. The cues sequence is lazy and
        // is enumerated when the payload is serialized.
        _cuesPayload = new
        {
            vid            = lesson.VideoId,
            title          = _vm.LessonTitle,
            lang_target    = AppSettings.LangTarget,
            lang_target_nv = AppSettings.LangNative,
            cues = cueList.Select((c, i) => new
            {
                id   = i + 1,
                start = c.Start,
                end  = c.End,
                text  = c.Text,
                text_zh = i < zhListSafe.Count ? zhListSafe[i] : "",
                tokens = tokenLists[i]
            })
        };
    }

    /// <summary>
    /// Turns one subtitle line into segments that cover it left to right. Tokens are sorted by
    /// Start, then End. Text between tokens becomes plain segments with no metadata, a token
    /// starting before the cursor (an overlap) is skipped, and any text left over becomes a
    /// trailing plain segment. Example: "ABCDE" with tokens [1,3) and [2,4) gives plain "A", token
    /// "BC" (cursor 3), skips [2,4), then tail "DE".
    /// </summary>
    private static List<OverlayTokenDto> BuildOverlayTokens(
        string sourceText,
        IReadOnlyList<SegmentToken> tokens)
    {
        var result = new List<OverlayTokenDto>();
        var cursor = 0;

        foreach (var token in tokens.Where(x => !string.IsNullOrEmpty(x.Text))
                                    .OrderBy(x => x.Start)
                                    .ThenBy(x => x.End))
        {
            if (token.Start < cursor)
            {
                continue;
            }

            // No gap is taken when a token starts past the end of the text, which keeps Substring
            // in range.
            if (token.Start > cursor && token.Start <= sourceText.Length)
            {
                var plain = sourceText.Substring(cursor, token.Start - cursor);
                if (!string.IsNullOrEmpty(plain))
                {
                    result.Add(new OverlayTokenDto(plain, null, null, null, null));
                }
            }

            // Only word tokens carry a lexeme key. Other kinds still keep lemma, reading and part
            // of speech.
            var key = token.Kind == SegmentTokenKind.Word ? token.LexemeKey : null;
            result.Add(new OverlayTokenDto(
                token.Text,
                key,
                token.Lemma ?? token.DictionaryForm,
                token.Reading,
                token.Pos));

            // Max stops the cursor from moving backwards when a token's End lies before the
            // cursor.
            cursor = Math.Max(cursor, token.End);
        }

        if (cursor < sourceText.Length)
        {
            var tail = sourceText.Substring(cursor);
            if (!string.IsNullOrEmpty(tail))
            {
                result.Add(new OverlayTokenDto(tail, null, null, null, null));
            }
        }

        return result;
    }

    //　Webview kanji 點下去查詢
    private async void OnNavigating(object? sender, WebNavigatingEventArgs e)
    {
        var url = e.Url;
        if (url == null) return;

        // 只處理我們自訂 scheme
        if (!url.StartsWith("app://", StringComparison.OrdinalIgnoreCase)) return;

        var uri = new Uri(url);
        var q = System.Web.HttpUtility.ParseQueryString(uri.Query);

        // The page's own ready signal. The grade map and mask settings are sent fire-and-forget,
        // so their failures are not seen here.
        if (url.StartsWith("app://ready", StringComparison.OrdinalIgnoreCase))
        {
            e.Cancel = true;  // 不讓 WebView 真的導航
            _webReady = true;
            _ = SetSrsMap();
            _ = ApplyMaskGradesAsync();   // ★ 補送一次
        }
        // 結果回寫
        else if (url.StartsWith("app://lookup", StringComparison.OrdinalIgnoreCase))
        {
            e.Cancel = true; // 不讓 WebView 真的導航
            
            // A new tap cancels the previous lookup's token, so a slower earlier lookup stops
            // before writing its results over the newer one.
            _lookupCts?.Cancel();
            _lookupCts = new CancellationTokenSource();
            var lookupCt = _lookupCts.Token;

            var text = System.Web.HttpUtility.UrlDecode(q["text"] ?? "") ?? "";
            // Missing or non-numeric s and e both default to 0.
            var st = int.TryParse(q["s"], out var s) ? s : 0;
            var ed = int.TryParse(q["e"], out var eN) ? eN : 0;
            
            var baseForm = q["base"] ?? "";

            var lessonItemUid = System.Web.HttpUtility.UrlDecode(q["lessonItemUid"] ?? "") ?? "";

            if (string.IsNullOrEmpty(text)) return;

            var isMultiLines = false;
            // This marker marks a multi-line selection. It is removed before copying, and such
            // selections skip speech and the dictionary entry.
            if (text.Contains("📢"))
            {
                isMultiLines = true;
                text = text.Replace("📢", "");
            }

            await Clipboard.SetTextAsync(text);

            if (_vm.CheckedAudio && !isMultiLines)
            {
                await _vm.SpeakAsync(text);
            }
            // The base form is used as the query when the page supplied one; otherwise the tapped
            // text is used.
            var q_word = !string.IsNullOrWhiteSpace(baseForm) ? baseForm : text;



            var entry = await _vm.LookupAndShowAsync(q_word, _vm.CheckedDict, st, ed);
            // Checked after each await so a superseded lookup writes nothing more to the page.
            if (lookupCt.IsCancellationRequested) return;




            if (_vm.CheckedDict)
            {
                if (!isMultiLines)
                {
                    // Clears the native gloss first so the previous word's gloss is not shown next
                    // to the new entry.
                    await webPlayer.EvaluateJavaScriptAsync($"window.__setEntryNative('');");
                    var jsonEntry = JsonSerializer.Serialize(entry);
                    var b64Entry = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonEntry));
                    await webPlayer.EvaluateJavaScriptAsync($"window.__setEntryB64('{b64Entry}');");
                }
            }
            
            // An unknown lexeme shows as grade 0.
            var grade = _vm.TryGetGrade(entry.LexemeKey, out var g0) ? g0 : 0;
            await webPlayer.EvaluateJavaScriptAsync($"window.__setCurrentGrade({grade});");

            var nativeWord = await _vm.TryGetNativeAsync(lessonItemUid, entry.LexemeKey, entry.Surface ?? text);
            if (lookupCt.IsCancellationRequested) return;
            var nativeJson = JsonSerializer.Serialize(nativeWord ?? "");
            await webPlayer.EvaluateJavaScriptAsync($"window.__setEntryNative({nativeJson});");
        }
        else if (url.StartsWith("app://ai-lookup", StringComparison.OrdinalIgnoreCase))
        {
            e.Cancel = true;
            var reading = System.Web.HttpUtility.UrlDecode(q["text"] ?? "") ?? "";
            var keyAi = System.Web.HttpUtility.UrlDecode(q["key"] ?? "") ?? "";
            var lessonItemUidAi = System.Web.HttpUtility.UrlDecode(q["lessonItemUid"] ?? "") ?? "";
            await _vm.AiLookupFromReadingAsync(lessonItemUidAi, reading, keyAi);
        }
        else if (url.StartsWith("app://setGrade", StringComparison.OrdinalIgnoreCase))
        {
            e.Cancel = true;
            var key = System.Web.HttpUtility.UrlDecode(q["key"] ?? "") ?? "";
            var text = System.Web.HttpUtility.UrlDecode(q["text"] ?? "") ?? "";
            var g = int.TryParse(q["g"], out var gg) ? gg : 0;
            // Only a non-blank key with grade 1 to 9 is applied. Anything else is ignored, but the
            // navigation is still cancelled.
            if (!string.IsNullOrWhiteSpace(key) && g is >= 1 and <= 9)
            {
                await _vm.SetGradeAsync(
                                    lessonItemUid: key,
                                    grade: g,
                                    lessonUid: _lessonUid,
                                    text
                                );



                // 答題回來的視覺立即反映當前等級（方便繼續評級）
                await webPlayer.EvaluateJavaScriptAsync($"window.__setCurrentGrade({g});");
                // 直接更新目前查詢的詞條等級與介面
                var keyJson = JsonSerializer.Serialize(key);
                await webPlayer.EvaluateJavaScriptAsync($"window.__setOneGrade({keyJson}, {g});");

                // 通知其他訂閱者等級已變更
                WeakReferenceMessenger.Default.Send(new LexemeGradeChangedMessage(key, g));
            }

        }
        else if (url.StartsWith("app://speak", StringComparison.OrdinalIgnoreCase))
        {
            e.Cancel = true;
            var text = System.Web.HttpUtility.UrlDecode(q["text"] ?? "") ?? "";
            var lessonItemUid = System.Web.HttpUtility.UrlDecode(q["lessonItemUid"] ?? "") ?? "";
            // Blank text neither speaks nor copies anything.
            if (!string.IsNullOrWhiteSpace(text))
            {
                await _vm.SpeakAsync(text, lessonItemUid);
                await Clipboard.SetTextAsync(text); // 發音後順手複製
            }
        }

    }

    private async void OnWebNavigated(object? sender, WebNavigatedEventArgs e)
    {
        _webReady = true;

        // ★ 如果 UpdateVideoAsync 已先準備好 payload，這裡再補送一次（保險）
        if (_cuesPayload != null)
        {
            await _vm.RequestLoadAsync(_cuesPayload);
        }

        // 再來才是主題等 UI 小事（避免還沒 loadVideo 就 run 主題）
        var theme = (AppSettings.ReadingMode == "Dark") ? "dark" : "light";
        // Queued rather than evaluated, so the theme runs in the flush after the payload request
        // and not before the video is loaded.
        EnqueueJs($"window.App?.setTheme?.({JsonSerializer.Serialize(theme)});");

        // 取得「本次頁面的生命週期 token」
        if (_pageCts is null) _pageCts = new();
        try
        {
            // A script that keeps failing stays at the head of the queue for the next navigation;
            // this only logs.
            await TryFlushJsQueueAsync(_pageCts.Token);
        }
        catch (Exception ex)
        {
            LogHelper.Error($"YTPlayerView OnWebNavigated:\n{ex.Message}");
        }
    }

    /// <summary>
    /// Records the lesson uid, fetches the lesson's grade map, injects it into the page, hands it
    /// to the view model and then runs the mask check. A missing lesson or a null response stops
    /// early, and any exception is logged.
    /// </summary>
    private async Task SetSrsMap()
    {
        try
        {

            if (_vm.CurrentLesson is null) return;

            _lessonUid = _vm.CurrentLesson.LessonUid;

            var checkedGlobal = AppSettings.GlobalColor;

            var res = await _lexemeGradeApi.GetSrsMapByLessonAsync(_lessonUid, checkedGlobal);

            if (res == null)
                return;

            var jsonMap = JsonSerializer.Serialize(res.Grades);

            // ★ 關鍵：把等級 map 注入頁面
            await webPlayer.EvaluateJavaScriptAsync($"window.__setSrsMap({jsonMap});");


            await _vm.SetLessonGradeMap(res.Grades);

            await _vm.CheckMaskAsync();
        }
        catch (Exception ex)
        {
            LogHelper.Error($"ReadingPage WebView_Navigated:\n{ex.Message}");
        }
    }

    private async Task TryFlushJsQueueAsync(CancellationToken ct)
    {
        // Without a ready page the queue is left as it is.
        if (!_webReady) return;

        await _injectLock.WaitAsync(ct);
        try
        {
            // 先確認 JS 真的可用（最多等 2 秒）
            if (!await WaitForJsReadyAsync(ct))
                return;

            // Dequeues one script at a time under the queue lock, so scripts added during the
            // flush are also sent in this pass.
            while (true)
            {
                string? js = null;
                lock (_pendingJs)
                {
                    if (_pendingJs.Count == 0) break;
                    js = _pendingJs.Dequeue();
                }

                // A script that still fails after its retries is put back at the head of the queue
                // and throws out of the loop; it and any scripts after it stay queued for the next flush.
                try
                {
                    await EvaluateWithRetryAsync(js!, ct);
                }
                catch
                {
                    // Once cancelled, the failed script is not put back. Example of a requeue:
                    // with [B, C] still queued, a failing A leaves [A, B, C].
                    if (!ct.IsCancellationRequested)
                    {
                        lock (_pendingJs)
                        {
                            var rest = _pendingJs.ToArray();
                            _pendingJs.Clear();
                            _pendingJs.Enqueue(js!);
                            foreach (var r in rest) _pendingJs.Enqueue(r);
                        }
                    }
                    throw;
                }
            }
        }
        finally
        {
            _injectLock.Release();
        }
    }

    /// <summary>
    /// Polls every 100 ms until the page defines App.load. It returns false when time runs out, and
    /// throws if the token is cancelled.
    /// </summary>
    private async Task<bool> WaitForJsReadyAsync(CancellationToken ct)
    {
        // 等 20 次 × 100ms = 2 秒
        const int maxRetries = 20;

        for (int i = 0; i < maxRetries; i++)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                var res = await webPlayer.EvaluateJavaScriptAsync(
                    "(() => !!(window.App && typeof App.load === 'function'))()");
                // WebView results can come back as a quoted string, so quotes are trimmed before
                // comparing with "true".
                if (string.Equals(res?.Trim('"'), "true", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            catch
            {
                // 可能是頁面正在卸載/還沒就緒：忽略並繼續等
            }
            await Task.Delay(100, ct);
        }
        return false;
    }

    /// <summary>
    /// Three attempts. The first two failures wait 50 and 150 ms; the third rethrows to the caller.
    /// </summary>
    private async Task EvaluateWithRetryAsync(string js, CancellationToken ct)
    {
        // 最多 3 次，重試間隔 50, 150 ms
        int[] delaysMs = { 50, 150, 300 };

        for (int attempt = 0; attempt < delaysMs.Length; attempt++)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                await webPlayer.EvaluateJavaScriptAsync(js);
                return; // 成功就結束
            }
            catch
            {
                // 最後一次仍失敗就丟出去讓外層走 queue fallback
                if (attempt == delaysMs.Length - 1) throw;
                await Task.Delay(delaysMs[attempt], ct);
            }
        }
    }

    public async Task OnHostAppearingAsync()
    {
        // 建立「這一頁」的生命週期
        _pageCts ??= new CancellationTokenSource();
    }


    public async Task OnHostDisappearingAsync()
    {
        // 終止這一頁的所有非同步工作
        await StopPlayerAsync();

        // Cancelling aborts any flush waiting on this token before it is disposed.
        _pageCts?.Cancel();
        _pageCts?.Dispose();
        _pageCts = null;


        // 讓下一頁重新初始化
        _webReady = false;

        // Queued scripts are dropped; the next page starts with an empty queue.
        lock (_pendingJs) _pendingJs.Clear();
    }




    private static List<Cue2> DemoCues() => new()
    {
        new(0.0, 2.5, "無法取得字幕檔")
    };

    public async Task ResizePlayerAsync()
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // 處理某些設備從 Navigated 過於快速
            await Task.Delay(100);
            await SafeEvalOrQueueAsync("requestResizePlayer && requestResizePlayer();");
        });
    }

    private Task SafeEvalOrQueueAsync(string js)
    {
        // Before readiness, scripts only go into the queue, to be flushed on navigation.
        if (!_webReady)
        {
            EnqueueJs(js);
            return Task.CompletedTask;
        }
        return TryEvaluateOrQueueAsync(js);
    }

    private async Task TryEvaluateOrQueueAsync(string js)
    {
        try
        {
            // A single two-second budget covers both the readiness wait and the retries. Running
            // out throws, and the catch queues the script.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
            if (!await WaitForJsReadyAsync(cts.Token))
            {
                // JS 還沒 ready → 先放進 queue，之後在 OnWebNavigated 的 flush 流程會再送
                EnqueueJs(js);
                return;
            }

            await EvaluateWithRetryAsync(js, cts.Token);
        }
        catch (Exception)
        {
            // 失敗就進 queue；下次 OnWebNavigated 再重試一次
            EnqueueJs(js);
        }
    }

    /// <summary>把設定中的遮罩等級同步到 JS（setMaskGrades）。</summary>
    private async Task ApplyMaskGradesAsync()
    {
        // Mask grades 1 to 4 follow the Again, Hard, Good and Easy settings in that order.
        if (!_webReady) return;

        _pendingMaskGrades = [];
        if (AppSettings.MaskAgain) _pendingMaskGrades.Add(1);
        if (AppSettings.MaskHard) _pendingMaskGrades.Add(2);
        if (AppSettings.MaskGood) _pendingMaskGrades.Add(3);
        if (AppSettings.MaskEasy) _pendingMaskGrades.Add(4);

        var gradesJson = JsonSerializer.Serialize(_pendingMaskGrades);
        var optionsJson = JsonSerializer.Serialize(new { blankShowFirstLetter = AppSettings.MaskBlankShowFirstLetter });
        var js1 = $"window.setMaskOptions?.({optionsJson});";
        var js2 = $"window.setMaskGrades?.({gradesJson});";

        // 某些 Android WebView / 背景喚醒時可能會因頁面尚未準備好而丟出異常。
        // 這裡做一次短延遲重試，避免「有改到但沒套用」的感覺。
        try
        {
            // Options are sent before grades.
            await webPlayer.EvaluateJavaScriptAsync(js1);
            await webPlayer.EvaluateJavaScriptAsync(js2);
        }
        catch
        {
            // 短暫等待後重試一次
            await Task.Delay(80);
            await webPlayer.EvaluateJavaScriptAsync(js1);
            await webPlayer.EvaluateJavaScriptAsync(js2);
        }
    }

    /// <summary>
    /// 請求播放器徹底停止：pause + stop。比只改 UI 深一層，避免背景仍在撥放。
    /// </summary>
    public async Task StopPlayerAsync()
    {
        try
        {
            // Every step in the script uses optional calls inside a try, and host-side errors are
            // swallowed as well. userPaused is set so the page treats the stop as a pause by the
            // user.
            await webPlayer.EvaluateJavaScriptAsync(
                @"    try {
        App?.clearPending?.();
        if (App) App.userPaused = true;
        App?.player?.pauseVideo?.();
        App?.player?.stopVideo?.();
    } catch(e) {}");
        }
        catch { }
    }
}

/*
 * Plays lesson text as speech. Plain text is encoded, hashed with the target language and speed
 * into a cache file name, fetched from the TTS API when missing (one fetch per key at a time
 * through per-key semaphores) and played through Plugin.Maui.Audio as many times as requested. A
 * single gate lets only one playback run at a time, and a linked cancellation source per playback
 * lets a new request or Cancel cut the current one short. When audio came from the server and the
 * local balance is below the safe level, the balance is refreshed and a negative result throws.
 * Saving a lesson to file goes straight to the API client.
 */
using Zalrator.Contracts.Helpers;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using RenraVel.Handler;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Resources;
using RenraVel.Services.Remote;
using System.Collections.Concurrent;
using Plugin.Maui.Audio;

namespace RenraVel.Services;

public sealed class TTSService : IDisposable
{
    // --- 播放控制 ---
    private IAudioPlayer? _player;
    /// <summary>
    /// Stream behind _player, kept so it can be disposed when the player is replaced.
    /// </summary>
    private Stream? _currentStream;
    /// <summary>
    /// Linked to the caller's token and replaced on every playback; Cancel and interrupting
    /// playbacks cancel it.
    /// </summary>
    private CancellationTokenSource? _playCts;
    /// <summary>
    /// One playback at a time across both play methods.
    /// </summary>
    private readonly SemaphoreSlim _playbackGate = new(1, 1);
    // --- 檔案鎖（阻止 TTS 生成 hash 檔的同時寫入問題）---
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _keyLocks = new();

    // --- 快取資料夾 ---
    private readonly string _baseCacheFolder;
    private readonly IUserCreditApiClient _creditApi;
    private readonly TtsApiClient _ttsApiClient;

    public TTSService(IUserCreditApiClient creditApi, TtsApiClient ttsApiClient, string? baseCacheFolder = null)
    {
        _creditApi = creditApi;
        _ttsApiClient = ttsApiClient;
        // The folder is created up front so cache writes never meet a missing directory.
        _baseCacheFolder = baseCacheFolder ?? Path.Combine(FileSystem.AppDataDirectory, "CacheFiles");
        Directory.CreateDirectory(_baseCacheFolder);
    }

    public bool IsPlaying => _player?.IsPlaying ?? false;
    public double? Duration => _player?.Duration;
    public double? Position => _player?.CurrentPosition;

    /// <summary>播放文字（結合檔案鎖 + 中斷 + 快取更新）</summary>
    public async Task PlayTextAsync(string lessonUid, string ttsProvider, string text, string voice, bool isSsml = false, int speed = 100,
                                    int repeatFirst = 1, int pauseMs = 0, bool interrupt = true, CancellationToken ct = default)
    {
        // Blank text plays nothing and triggers no credit check.
        if (string.IsNullOrWhiteSpace(text)) return;
        // A repeat count of zero or less plays once; a negative pause becomes no pause.
        if (repeatFirst < 1) repeatFirst = 1;
        if (pauseMs < 0) pauseMs = 0;

        if (!isSsml)
            text = TtsHelper.EncodeText(text);

        // The key is built from the target-language setting, the encoded text and speed only, so
        // the same text at the same speed maps to one cache file whatever the voice or provider.
        var key = TtsHelper.GetHashKey(AppSettings.LangTarget, text, speed);
        var fullPath = Path.Combine(_baseCacheFolder, key + ".mp3");

        // 從快取或伺服器取得音源
        var (path, needCredits) = await GetOrCreateAudioFileAsync(lessonUid, ttsProvider, key, fullPath, text, voice, speed, repeatFirst, pauseMs, isSsml, ct);

        // 重複播放
        for (int i = 0; i < repeatFirst; i++)
        {
            // ★ 關鍵：每次都是完整片段直接播
            await PlayAudioFileAsync_NoAutoCancel(path, interrupt, ct);
            // ★ 每次播放後插入停頓
            if (i <= (repeatFirst - 1) && pauseMs > 0)
                await Task.Delay(pauseMs, ct);
        }

        // needCredits is true only when this call fetched from the server; cache hits and failed
        // fetches skip the check, and the refresh runs only when the local balance is under
        // SafeBalance.
        if (needCredits && UserSession.Instance.Balance < AppSettings.SafeBalance)
        {
            var pb = await _creditApi.GetBalanceAsync(UserSession.Instance.UserId, ct);
            int balance = pb.Data;
            UserSession.Instance.Balance = balance;
            // Thrown after the audio has already played.
            if (balance < 0)
                throw new CreditNotEnoughException(balance, "沒有點數可以使用, 請進行點數加值或訂閱");
        }
    }

    /// <summary>依照 LessonItem 的規則播多次</summary>
    public async Task PlaySingleItemAsync(string lessonUid, string ttsProvider, LessonItem item, string targetVoice, string nativeVoice, int speed = 100,
                                          int repeatFirst = 1, int pauseMs = 0, bool playNative = false, int repeatLast = 0, bool interrupt = true, CancellationToken ct = default)
    {
        // 1) TTS 播目標語言
        await PlayTextAsync(lessonUid, ttsProvider, item.Target, targetVoice, false, speed, repeatFirst, pauseMs, interrupt, ct);

        // 2) TTS 播母語
        if (playNative)
            await PlayTextAsync(lessonUid, ttsProvider, item.Native, nativeVoice, false, speed, 1, pauseMs, interrupt, ct);

        // 3) TTS 播目標語言額外播放
        for (int i = 0; i < repeatLast; i++)
        {
            // PlayTextAsync already pauses after its single play, so with pauseMs 500 each extra
            // repeat is followed by about 1000 ms of silence.
            await PlayTextAsync(lessonUid, ttsProvider, item.Target, targetVoice, false, speed, 1, pauseMs, interrupt, ct);
            if (pauseMs > 0)
                await Task.Delay(pauseMs);
        }
    }

    public async Task<bool> SaveToFileAsync(string ttsProvider, string lessonUid, string outputMp3Path, IEnumerable<LessonItemDto> items, string targetVoice, string nativeVoice,
                                            int speed = 100, int repeatFirst = 1, int pauseMs = 0, bool playNative = false, int repeatLast = 0, bool byChunk = false, CancellationToken ct = default)
    {
        // The server renders the whole file; current playback state is untouched.
        return await _ttsApiClient.SaveFileFromSsmlAsync(ttsProvider, lessonUid, outputMp3Path, items, targetVoice, nativeVoice, speed, repeatFirst, pauseMs, playNative, repeatLast, byChunk, ct);
    }

    public void Pause() => _player?.Pause();
    public void Resume() => _player?.Play();

    /// <summary>
    /// Cancelling makes the wait registered in WaitForPlaybackEndAsync stop the player and end the
    /// playback task as cancelled.
    /// </summary>
    public void Cancel() => _playCts?.Cancel();

    public async Task StopAsync()
    {
        _player?.Stop();
    }

    /// <summary>
    /// 取得音檔（優先快取 / 以 hash 檔名加鎖 / 送 storageKey）
    /// </summary>
    private async Task<(string File, bool IsPreBuied)> GetOrCreateAudioFileAsync(string lessonUid, string ttsProvider, string key, string fullPath, string text, string voice, int speed, int repeatFirst = 1, int pauseMs = 0, bool isSsml = false, CancellationToken ct = default)
    {
        // With caching off an existing file is ignored and audio is always fetched again.
        var toPlayCache = AppSettings.ToPlayCache;
        if (toPlayCache)
        {
            if (File.Exists(fullPath))
                return (fullPath, false);
        }

        // The file is checked before and after taking the key lock, because a caller that waited
        // may find the file written by the one ahead of it.
        var keyLock = _keyLocks.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
        await keyLock.WaitAsync(ct);
        try
        {
            if (toPlayCache)
            {
                if (File.Exists(fullPath))
                    return (fullPath, false);
            }

            try
            {
                // The client's returned path is what gets played; true tells the caller that
                // credits may have been spent.
                var playProductTts = await _ttsApiClient.SaveToFileAsync(ttsProvider, text, voice, speed, fullPath, lessonUid, isSsml, ct);
                return (playProductTts, true);
            }
            catch (Exception ex) when (ex is not CreditNotEnoughException)
            {
                // A server failure returns an empty path, which the player treats as nothing to
                // play instead of an error; a refused balance goes on to the caller.
                return ("", false);
            }
        }
        finally
        {
            // The lock entry is dropped once released, so the dictionary holds only keys being
            // fetched right now.
            keyLock.Release();
            _keyLocks.TryRemove(key, out _);
        }
    }

    /// <summary>
    /// 播放檔案（會先中斷當前播放，因此不自動做額外防斷）
    /// </summary>
    private async Task PlayAudioFileAsync_NoAutoCancel(string fullPath, bool interrupt, CancellationToken externalCt)
    {
        // An empty path from a failed fetch returns without playing.
        if (string.IsNullOrWhiteSpace(fullPath))
            return;
        if (!File.Exists(fullPath))
            throw new FileNotFoundException(fullPath);

        if (interrupt)
        {
            // Cancelling before waiting on the gate ends the running playback so the gate frees
            // quickly; the source may already be disposed, hence the catch.
            try { _playCts?.Cancel(); } catch (ObjectDisposedException) { /* ignore */ }
        }

        // ★★★ 關鍵：整段播放期間獨占 gate ★★★
        await _playbackGate.WaitAsync(externalCt);
        try
        {
            // The old source is cancelled and disposed only when interrupting; otherwise it is
            // just replaced.
            if (interrupt)
            {
                _playCts?.Cancel();
                _playCts?.Dispose();
            }

            _playCts = CancellationTokenSource.CreateLinkedTokenSource(externalCt);
            var ct = _playCts.Token;

             // The previous player and stream are released before new ones take their place.
             _player?.Stop();
              _player?.Dispose();
            _currentStream?.Dispose();

            _currentStream = File.OpenRead(fullPath);
            _player = AudioManager.Current.CreatePlayer(_currentStream);

            // 先等播放真的開始
            var waitTask = WaitForPlaybackEndAsync(_player, ct);

            _player.Play();
            // Polls IsPlaying every 20 ms for up to about 600 ms and returns after that even if
            // playback never started.
            await WaitUntilPlayingAsync(_player, ct);


            // 播放完成時回傳
            await waitTask;
        }
        finally
        {
            // Only the stream is cleared; the player stays so Pause, Resume and IsPlaying still
            // refer to it.
            _currentStream?.Dispose();
            _currentStream = null;
            _playbackGate.Release();
        }
    }


    /// <summary>
    /// 直接播放 byte[] 音訊資料（MP3/WAV...）
    /// - interrupt=true：會先停掉目前播放並中斷舊任務
    /// </summary>
    private async Task PlayAudioBytesAsync_NoAutoCancel(byte[] bytes, bool interrupt, CancellationToken externalCt)
    {

        // Buffers shorter than 256 bytes are treated as nothing to play.
        if (bytes == null || bytes.Length < 256)
            return;

        if (interrupt)
        {
            try { _playCts?.Cancel(); } catch (ObjectDisposedException) { /* ignore */ }
        }

        await _playbackGate.WaitAsync(externalCt);
        try
        {
            if (interrupt)
            {
                _playCts?.Cancel();
                _playCts?.Dispose();
            }

            _playCts = CancellationTokenSource.CreateLinkedTokenSource(externalCt);
            var ct = _playCts.Token;


            // 1) 先停止「目前正在播的」（但不要 await 等它，避免卡到被取消）
            try { _player?.Stop(); } catch { /* ignore */ }

            // 2) 再 dispose 舊 player/stream
            _player?.Dispose();
            _player = null;

            _currentStream?.Dispose();
            _currentStream = null;


            // 3) 建立新的播放資源（用 MemoryStream）
            _currentStream = new MemoryStream(bytes, 0, bytes.Length, writable: false, publiclyVisible: false);
            _currentStream.Position = 0;

            _player = AudioManager.Current.CreatePlayer(_currentStream);

            // 4) 等待播放真的開始 + 播放結束
            var waitTask = WaitForPlaybackEndAsync(_player, ct);

            _player.Play();
            await WaitUntilPlayingAsync(_player, ct);

            await waitTask;

            // 5) task 完成後才停止（先 Stop 再 Delay 再 Dispose，最後才允許下一輪）
            try { _player.Stop(); } catch { /* ignore */ }

            // 給 native 一點時間完全交還 buffer（關鍵）
            await Task.Delay(50, ct);

            _player?.Dispose();
            _player = null;

            return;

        }
        catch (Exception ex)
        {
            LogHelper.Error(ex.Message);
        }
        finally
        {
            _currentStream?.Dispose();
            _currentStream = null;
            _playbackGate.Release();
        }
    }

    private static Task WaitForPlaybackEndAsync(IAudioPlayer player, CancellationToken ct)
    {
        // Continuations run asynchronously so awaiting code does not run inside the player's event
        // callback.
        var tcs = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);

        EventHandler? onEnded = null;
        onEnded = (s, e) =>
        {
            // The handler unsubscribes itself; TrySet calls are used because the end and the
            // cancel callback can both fire.
            player.PlaybackEnded -= onEnded;
            tcs.TrySetResult(null);
        };

        player.PlaybackEnded += onEnded;

        // On cancellation the handler is removed, a playing player is stopped and the task ends as
        // cancelled.
        ct.Register(() =>
        {
            player.PlaybackEnded -= onEnded;
            if (player.IsPlaying)
                player.Stop();
            tcs.TrySetCanceled(ct);
        });

        return tcs.Task;
    }

    private static async Task WaitUntilPlayingAsync(
    IAudioPlayer player,
    CancellationToken ct)
    {
        var start = DateTime.UtcNow;
        while (!player.IsPlaying &&
               (DateTime.UtcNow - start).TotalMilliseconds < 600)
        {
            await Task.Delay(20, ct);
        }
    }

    public void Dispose()
    {
        _player?.Dispose();
        _currentStream?.Dispose();
        _playCts?.Dispose();
        _playbackGate?.Dispose();

        // Disposes any per-key locks still held in the dictionary.
        foreach (var kv in _keyLocks)
            kv.Value.Dispose();

    }

}

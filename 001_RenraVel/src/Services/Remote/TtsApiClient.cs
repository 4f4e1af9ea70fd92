/*
 * Requests speech audio from the backend and writes it to a local file in two ways.
 * SaveToFileAsync posts a synthesis request, receives a URL and downloads the bytes from it.
 * SaveFileFromSsmlAsync posts a whole lesson and streams the returned MP3 straight to disk. Both
 * first read the shared UserSession balance, and only when it is below AppSettings.SafeBalance do
 * they refresh it through the credit client, stopping with an exception if the refreshed value is
 * negative. Failures reach the caller as exceptions rather than as return values.
 */
using RenraVel.Handler;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services.Api;
using Microsoft.Maui.Storage;
using Plugin.Maui.Audio;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace RenraVel.Services.Remote;

public class TtsApiClient
{
    private readonly IBaseApiClient _client;
    private readonly IUserCreditApiClient _creditApi;
    private readonly IAudioManager _audio;

    public TtsApiClient(IUserCreditApiClient creditApi, IBaseApiClient client)
    {
        _creditApi = creditApi;
        _client = client;
    }

    /// <summary>
    /// Returns outputPath unchanged once the audio is written; the parent directory is created if
    /// needed.
    /// </summary>
    public async Task<string> SaveToFileAsync(
       string ttsProvider,
       string text,
       string voice,
       int speed,
       string outputPath,
       string lessonUid,
       bool isSsml,
       CancellationToken ct = default)
    {
        // 🧩 0️⃣ 室入條件檢查
        if (UserSession.Instance.Balance < AppSettings.SafeBalance)
        {
            // The server value replaces the cached balance, so once it reaches SafeBalance or
            // more, later calls skip this fetch.
            var result = await _creditApi.GetBalanceAsync(UserSession.Instance.UserId, ct);
            var balance = result.Data;
            UserSession.Instance.Balance = balance;
            if (balance < 0)
                throw new CreditNotEnoughException(balance, "沒有點數可以使用, 請進行點數加值或訂閱");
        }

        // An empty name, or any name containing "auto" or "google" in any case, becomes "google";
        // a name such as "Azure" passes through unchanged.
        if (ttsProvider == "" || ttsProvider.Contains("auto",StringComparison.OrdinalIgnoreCase) || ttsProvider.Contains("google", StringComparison.OrdinalIgnoreCase)) ttsProvider = "google";
        // Only a provider equal to "azure" in any case gets the Neural model; every other provider
        // gets Wavenet whatever the voice name is.
        var model = ttsProvider.ToLower()=="azure" ? "Neural": voice.Contains("Wavenet") ? "Wavenet":"Wavenet";

        // 2️⃣ 呼叫後端 API 取得 URL
        var req = new Zalrator.Contracts.Shared.SynthesizeReq
        {
            ByCache = AppSettings.ToPlayCache,
            IsSsml = isSsml,
            LangTarget = AppSettings.LangTarget,
            Text = text,
            Voice = voice,
            Model = model,
            Provider = ttsProvider,
            Speed = speed,
            Format = "mp3",
            LessonUid = lessonUid // ✅ 提供給後端權限校驗使用
        };

        // The response needs Success, a Data object and a non-blank Url, otherwise a plain
        // Exception is thrown with the server message or the fallback text.
        var result2 = await _client.PostAsync<Zalrator.Contracts.Shared.TtsResponse>("/tts/synthesize", req, ct);
        if (!result2.Success || result2.Data is null || string.IsNullOrWhiteSpace(result2.Data.Url))
            throw new Exception("TTS 回傳資料異常：" + (result2.Message ?? "無內容"));

        // 3️⃣ 下載音檔
        var fileResult = await _client.GetBytesAsync(result2.Data.Url, ct);
        // A failed download throws before any directory or file is created.
        if (!fileResult.Success || fileResult.Data is null)
            throw new Exception("下載音檔失敗：" + (fileResult.Message ?? "Unknown"));

        // 4️⃣ 寫入檔案
        Directory.CreateDirectory(Path.GetDirectoryName(outputPath)!);
        // WriteAllBytesAsync replaces any existing file at outputPath.
        await File.WriteAllBytesAsync(outputPath, fileResult.Data, ct);

        return outputPath;
    }

    /// <summary>
    /// 呼叫 /tts/azure/save 讓伺服器生成並回傳 MP3 串流，
    /// 存到本機後回傳是否成功。
    /// </summary>
    public async Task<bool> SaveFileFromSsmlAsync(
      string provider, //未使用
      string lessonUid, 
      string outputMp3Path,
      IEnumerable<Zalrator.Contracts.Shared.LessonItemDto> items,
      string targetVoice,
      string nativeVoice,
      int speed,
      int repeatFirst,
      int pauseMs,
      bool playNative,
      int repeatLast,
      bool byChunk,
      CancellationToken ct = default)
    {
        // 0️⃣ 點數檢查
        if (UserSession.Instance.Balance < AppSettings.SafeBalance)
        {
            var result = await _creditApi.GetBalanceAsync(UserSession.Instance.UserId, ct);
            var balance = result.Data;
            UserSession.Instance.Balance = balance;
            if (balance < 0)
                throw new CreditNotEnoughException(balance, "沒有點數可以使用, 請進行點數加值或訂閱");
        }

        // 1️⃣ 組請求
        var dto = new Zalrator.Contracts.Shared.SaveLessonReq
        {
            LessonUid = lessonUid,
            LangTarget = AppSettings.LangTarget,
            Items = items.ToList(),
            TargetVoice = targetVoice,
            NativeVoice = nativeVoice,
            Speed = speed,
            RepeatFirst = repeatFirst,
            RepeatLast = repeatLast,
            PauseMs = pauseMs,
            ByChunk = byChunk,
            PlayNative = playNative
        };

        // 2️⃣ POST 並以串流讀取二進位
        using var resp = await _client.SendRawAsync(
            new HttpRequestMessage(HttpMethod.Post, "/tts/azure/save")
            { Content = JsonContent.Create(dto) },
            HttpCompletionOption.ResponseHeadersRead, ct);

        // 如果 Unauthorized，就重試
        if (resp.StatusCode == HttpStatusCode.Unauthorized)
        {
            // A new HttpRequestMessage is built because one request message cannot be sent twice.
            // Disposing the 401 response frees its connection before the single retry, and a
            // non-success status on the retry throws HttpRequestException.
            resp.Dispose();
            using var retry = await _client.SendRawAsync(
                new HttpRequestMessage(HttpMethod.Post, "/tts/azure/save")
                { Content = JsonContent.Create(dto) },
                HttpCompletionOption.ResponseHeadersRead, ct);

            retry.EnsureSuccessStatusCode();
            await using var retryStream = await retry.Content.ReadAsStreamAsync(ct);
            Directory.CreateDirectory(Path.GetDirectoryName(outputMp3Path)!);
            await using var retryFs = File.Create(outputMp3Path);
            await retryStream.CopyToAsync(retryFs, 81920, ct);
            // The retry path returns here, so the balance refresh after the normal path does not
            // run for it.
            return true;
        }

        // Any status other than 401 that is not a success throws HttpRequestException before the
        // output file is created.
        resp.EnsureSuccessStatusCode();
        await using var srcStream = await resp.Content.ReadAsStreamAsync(ct);
        Directory.CreateDirectory(Path.GetDirectoryName(outputMp3Path)!);
        await using var fs = File.Create(outputMp3Path);
        // ResponseHeadersRead plus an 81920-byte copy buffer stream the MP3 to disk without
        // holding it all in memory; File.Create truncates an existing file.
        await srcStream.CopyToAsync(fs, 81920, ct);

        // 生成成功後更新餘額
        if (UserSession.Instance.Balance < AppSettings.SafeBalance)
        {
            // The balance is read again after generation. A negative value throws
            // CreditOverdrawnException even though the MP3 has already been written.
            var result = await _creditApi.GetBalanceAsync(UserSession.Instance.UserId, ct);
            var balance = result.Data;
            UserSession.Instance.Balance = balance;
            if (balance < 0)
                throw new CreditOverdrawnException(balance, "餘額已使用完畢, 請進行點數加值或訂閱");
        }

        return true;
    }
}

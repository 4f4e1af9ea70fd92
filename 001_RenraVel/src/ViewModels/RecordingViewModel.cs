/*
 * Drives a pronunciation practice screen over a list of RecordingItem entries: navigation moves
 * CurrentIndex and CurrentItem, skipping items whose Target is empty. Text-to-speech playback,
 * recording, replay and pronunciation scoring all act on CurrentItem. Recording must be started
 * and stopped before analysis, because AnalyzePronunciationAsync sends whatever file path the
 * shared recorder service last produced. Scoring results come back as JSON, which is rendered into
 * colored per-syllable HTML and stored in AnalysisResult, while Score holds the numeric summary.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services;
using RenraVel.Services.Api;
using RenraVel.Services.Remote;
using RenraVel.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.ViewModels;

public partial class RecordingViewModel : ObservableObject
{
    /// <summary>
    /// Lesson identifier passed unchanged to every TTS and pronunciation call.
    /// </summary>
    private string _lessonUid;
    private readonly AudioRecorderCustomService _recorderService = new AudioRecorderCustomService();
    private readonly IPronunciationApiClient _pronApi;
    private readonly IBaseApiClient _api;
	private readonly TTSService _ttsService;
    /// <summary>
    /// Prefixed to status texts placed in AnalysisResult so the rendered page keeps a white
    /// background.
    /// </summary>
    string _bgstyle = "<style>body {background-color: white !important;}</style>";
    /// <summary>
    /// Resolved once per view model; AnalyzePronunciationAsync takes the text before its last
    /// hyphen as the language, so a voice named "en-US-JennyNeural" yields "en-US".
    /// </summary>
    string _targetVoice = VoiceHelper.GetVoiceByLanguage("Azure", AppSettings.LangTarget, -1).Value;

    public ObservableCollection<RecordingItem> Items { get; } = new ObservableCollection<RecordingItem>();

    public RecordingViewModel(string lessonUid, TTSService ttsService, IPronunciationApiClient pronApi, IBaseApiClient api
)
    {
        _lessonUid = lessonUid;
		_ttsService = ttsService;
        _pronApi = pronApi;
        _api = api;

		// Starts with only the style so the analysis area shows an empty white page.
		AnalysisResult = _bgstyle;
	}

    [ObservableProperty] private string recordIcon = "microphone.png";
    [ObservableProperty] private string statusMessage = "尚未錄音";
    [ObservableProperty] bool isRecording;
    [ObservableProperty] int currentIndex;
    [ObservableProperty] RecordingItem currentItem;
    [ObservableProperty] private string score = string.Empty;
    [ObservableProperty] private string analysisResult = string.Empty;
    [ObservableProperty] private HtmlWebViewSource analysisHtml;

    /// <summary>
    /// The generated IsRecording setter does not notify this derived property, so the start and
    /// stop commands raise its change by hand.
    /// </summary>
    public bool IsNotRecording => !IsRecording;

    /// <summary>
    /// A null argument leaves the list untouched; otherwise the list is replaced and UpdateCurrent
    /// may advance past leading items with empty targets.
    /// </summary>
    public void LoadItems(IEnumerable<RecordingItem> items)
    {
        if (items == null) return;
        Items.Clear();
        foreach (var it in items) Items.Add(it);
        CurrentIndex = 0;
        UpdateCurrent();
    }

    [RelayCommand]
    void Next()
    {
        // Looks ahead past empty targets and moves only when a later non-empty item exists.
        var ahead = CurrentIndex + 1;
        while (ahead < Items.Count && Items[ahead].Target == "") ahead++;
        // With targets "a", "", "b" and index 0, ahead becomes 2 and item "b" is shown.
        if (ahead < Items.Count) { CurrentIndex = ahead; UpdateCurrent(); }
    }

    [RelayCommand]
    void Previous()
    {
        // Mirrors Next backwards; from index 2 over an empty item 1 it lands on 0, and it stays
        // put if every earlier item is empty.
        var back = CurrentIndex - 1;
        while (back >= 0 && Items[back].Target == "") back--;
        if (back >= 0) { CurrentIndex = back; UpdateCurrent(); }
    }

    void UpdateCurrent()
    {
        // Clears the previous analysis so an old result never appears under a new item.
        CurrentItem = GetNext();
        AnalysisResult = _bgstyle;
    }

    RecordingItem GetNext()
    {
		// Returns the item at CurrentIndex, or null when the index is out of range, including on
		// an empty list.
		var next = Items.Count > 0 && CurrentIndex >= 0 && CurrentIndex < Items.Count ? Items[CurrentIndex] : null;
        if (next == null) return null;
        if (next.Target == "")
        {
            //RecordingItem.Target empty
            CurrentIndex += 1;
            // Skipping advances CurrentIndex as a side effect; if every remaining item is empty,
            // the index ends at Items.Count and null is returned.
            return GetNext();
        }
        return next;
	}

	[RelayCommand]
	async Task PlayTTSAsync()
	{
		if (CurrentItem == null) return;
		try
		{
			// Exceptions from playback are caught and discarded, so the view shows nothing on
			// failure.
			await _ttsService.PlayTextAsync(_lessonUid, "Azure", CurrentItem.Target, _targetVoice,
				false, 100, 1, 0, true);
		}
		catch (Exception)
		{
		}
	}

	[RelayCommand]
    async Task StartRecordingAsync()
    {
        try
        {
            // A second start while recording is ignored.
            if (IsRecording)
                return;

            await _recorderService.StartRecordingAsync();
            // Set only after the recorder starts, so a failed start leaves the state not recording
            // and shows the permission alert; Score is cleared for the new attempt.
            IsRecording = true;
            this.Score = "";
            OnPropertyChanged(nameof(IsNotRecording));
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlertAsync("Alert", "無法錄音, 請確認系統有麥克風存取權限", "OK");
        }
    }

    [RelayCommand]
    async Task StopRecordingAsync()
    {
        // Stopping when not recording does nothing.
        if (!IsRecording) return;
        await _recorderService.StopRecordingAsync();
        IsRecording = false;
        OnPropertyChanged(nameof(IsNotRecording));
    }

    [RelayCommand]
    async Task PlayRecordingAsync()
    {
        // Replays the recorder's last output without checking IsRecording.
        await _recorderService.PlayLastOutputAsync();
    }


    [RelayCommand]
    private async Task AnalyzePronunciationAsync()
    {
        if (CurrentItem == null) return;
        var filepath = _recorderService.GetFilePath();
        // A blank path means nothing has been recorded yet.
        if (string.IsNullOrWhiteSpace(filepath))
        {
            AnalysisResult = _bgstyle + "請先錄音再分析";
            return;
        }

        AnalysisResult = _bgstyle + "分析中...";
        try
        {
            string language = _targetVoice.Substring(0, _targetVoice.LastIndexOf('-'));
            var result = await _pronApi.AssessAsync(_lessonUid, filepath, language, CurrentItem.Target, CancellationToken.None);

            var score = result.PronunciationScore;
            this.Score = $"Score : {score:F1}";
            // The builder returns null when the JSON has no NBest[0].Words, and the plain score
            // text used then carries no style prefix.
            AnalysisResult = BuildPhonemeHtmlFromRawJson(result.RawJson) ?? $"分數: {score:F1}";
        }
        catch (Exception ex)
        {
            // Any failure, including from building the HTML, is reported with its message in the
            // analysis area.
            AnalysisResult = _bgstyle + "分析失敗: " + ex.Message;
        }
    }

    /// <summary>
    /// Posts the WAV file as multipart form data with language, reference text, a hundred-point
    /// grading system and phoneme granularity, then parses the reply and returns the HTML or a
    /// score text.
    /// </summary>
    private async Task<string> AnalyzePronunciationInternalAsync(string language, string referenceText, string filePath, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            throw new FileNotFoundException("WAV file not found.", filePath);

        using var form = new MultipartFormDataContent();

        form.Add(new StringContent(language), "Language");
        form.Add(new StringContent(referenceText), "ReferenceText");
        form.Add(new StringContent("HundredMark"), "GradingSystem");
        form.Add(new StringContent("Phoneme"), "Granularity");

        // Wav 檔
        await using var fs = File.OpenRead(filePath);
        // The file stream stays open until the method ends, so the request can read it while it is
        // sent.
        var sc = new StreamContent(fs);
        sc.Headers.ContentType = new MediaTypeHeaderValue("audio/wav");
        form.Add(sc, "Audio", Path.GetFileName(filePath));

        // 自帶 Authorization 表頭，避免被 baseClient.DefaultRequestHeaders 蓋掉
        var req = new HttpRequestMessage(HttpMethod.Post, "api/pronunciation/assess")
        {
            Content = form
        };

        // 如果 AccessToken 存在並且原本沒有 Authorization，則加上
        if (!string.IsNullOrWhiteSpace(_api.AccessToken) && req.Headers.Authorization == null)
        {
            // A freshly created request has no Authorization header, so the bearer token is added
            // whenever it is not blank.
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _api.AccessToken);
        }

        using var res = await _api.SendRawAsync(req, HttpCompletionOption.ResponseContentRead, ct);
        var raw = await res.Content.ReadAsStringAsync(ct);

        // A non-success status throws with the status code, reason and raw body.
        if (!res.IsSuccessStatusCode)
            throw new InvalidOperationException($"Pronunciation assess failed: {(int)res.StatusCode} {res.ReasonPhrase}\n{raw}");

        PronunciationAssessResultDto? dto;
        try
        {
            // Case-insensitive matching lets the response's property casing differ from the DTO.
            dto = System.Text.Json.JsonSerializer.Deserialize<PronunciationAssessResultDto>(raw, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Pronunciation assess response JSON parse failed.\nRaw=" + raw, ex);
        }

        if (dto == null)
            throw new InvalidOperationException("Pronunciation assess response is empty.\nRaw=" + raw);

        this.Score = $"Score : {dto.PronunciationScore:F1}";

        // 產生可視化的音素 HTML（用 rawJson）
        var html = BuildPhonemeHtmlFromRawJson(dto.RawJson);
        // Falls back to a plain score text when no HTML could be built.
        return string.IsNullOrWhiteSpace(html) ? $"分數: {dto.PronunciationScore:F1}" : html;
    }

    /// <summary>
    /// Variant that reads per-word Phonemes; a phoneme without an AccuracyScore counts as 0, so
    /// scores 75 and 40 render as green and as red with a cross mark.
    /// </summary>
    private string BuildPhonemeHtmlFromRawJsonX(string rawJson)
    {
        // Expect structure: { "NBest": [ { "Words": [ ... ] } ] }
        var job = JsonConvert.DeserializeObject<dynamic>(rawJson);
        var parts = new List<string>();

        var words = job?.NBest?[0]?.Words;
        if (words == null) return null;

        foreach (var w in words)
        {
            var phonemes = w?.Phonemes;
            if (phonemes == null) continue;

            foreach (var p in phonemes)
            {
                var jobj = p as JObject; // Newtonsoft.Json.Linq.JObject
                if (jobj == null) continue;

                var phoneme = jobj["Phoneme"]?.ToString() ?? "";
                double score = 0;
                var pa = jobj["PronunciationAssessment"] as JObject;
                if (pa != null && pa["AccuracyScore"] != null)
                    score = pa["AccuracyScore"].Value<double>();

                string colored = score < 60
                    ? $"<span style='color:red;'>❌{phoneme}</span>"
                    : $"<span style='color:green;'>{phoneme}</span>";

                parts.Add(colored);
            }

            // A gray slash follows each word that has phonemes, and the last slash is removed
            // below.
            parts.Add("<span style='color:gray;'>&nbsp;/&nbsp;</span>");
        }

        if (parts.Count > 0) parts.RemoveAt(parts.Count - 1);
        return "<style>body {background-color: white !important;}</style>" + string.Join(" ", parts);
    }

    private string BuildPhonemeHtmlFromRawJson(string rawJson)
    {
        // Expect structure: { "NBest": [ { "Words": [ ... ] } ] }
        var job = JsonConvert.DeserializeObject<dynamic>(rawJson);
        // Returns null when the expected structure is absent, letting callers fall back to a plain
        // score.
        if (job?.NBest?[0]?.Words == null) return null;

        var parts = new List<string>();
        foreach (var w in job.NBest[0].Words)
        {
            // Despite the variable name, this reads each word's Syllables and shows their Grapheme
            // text.
            var phonemes = w?.Syllables;
            if (phonemes == null) continue;

            foreach (var p in phonemes)
            {
                // 音素內容
                string phone = p["Grapheme"]?.ToString() ?? "";

                // 安全讀 AccuracyScore（可能不存在 or JToken）
                JToken acc = p["PronunciationAssessment"]?["AccuracyScore"] as JToken;
                // A missing score counts as 0, so the syllable is shown in red.
                double score = acc == null ? 0 : acc.Value<double>();

                // coloring: ≥80 green, ≥60 orange, else red
                string color = score >= 80 ? "green" :
                               score >= 60 ? "orange" : "red";

                // Colored in three bands: 85 is green, 70 orange and 59.9 red.
                parts.Add($"<span style='color:{color}; font-weight:600;'>{phone}</span>");
            }
            parts.Add("<span style='color:gray;'> / </span>");
        }

        // Drops the separator added after the final word.
        if (parts.Count > 0) parts.RemoveAt(parts.Count - 1);
        return "<style>body{background:#fff;font-size:20px}</style>" + string.Join("", parts);
    }

    void UpdateCurrentItem()
    {
        // Unlike GetNext, this does not skip empty targets.
        CurrentItem = Items.Count > 0 && CurrentIndex >= 0 ? Items[CurrentIndex] : null;
        // The status is one-based: index 0 of five items reads as item 1 of 5.
        StatusMessage = $"目前第 {CurrentIndex + 1} 筆，共 {Items.Count} 筆";
    }
}

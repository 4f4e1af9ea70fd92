/*
 * Drives importing a YouTube video as lesson text. ImportYoutubeAsync checks the URL, extracts the
 * video id, fetches subtitles, title and duration through YouTubeApiClient with the session access
 * token, and then asks the AI service to grade the first 500 characters. The two chunking commands
 * first confirm that the subtitle text is in the current target language, then rewrite SubTitle
 * into one line per sentence or chunk. SaveAsync hands the same lesson uid and fields to
 * ImportLessonViewModel and opens the import page. _lessonUid and _isDialog carry across these
 * calls, so the expected order is import, optional chunking, then save.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraVel.Helpers;
using RenraVel.Services;
using RenraVel.Services.Remote; // YouTubeApiClient, TranslatorExtrasClient 所使用的命名空間
using RenraVel.Models;

using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Enums;
using Zalrator.Data.Extensions;
using Zalrator.Data.Helpers;

using Microsoft.Extensions.DependencyInjection;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;


namespace RenraVel.ViewModels
{
    public partial class ImportYTSubtitleViewModel : ObservableObject
    {
        // 直接引用你給的 API client（不再使用 helper 的靜態方法）
        private readonly IAILanguageLevelResponsesService _aiLanguageLevelService;
        private readonly YouTubeApiClient _ytClient;
        private readonly IAIChunkingService _aiChunkingService;
        private readonly ITranslatorExtrasClient _extraTranslator;

        // ===== Bindable fields =====
        [ObservableProperty]
        private string sourceUrl;

        [ObservableProperty]
        private string title;

        [ObservableProperty]
        private string subTitle;

        [ObservableProperty]
        private string level;

        [ObservableProperty]
        private bool isBusy;

        private string Duration;
        /// <summary>
        /// A single uid ties together the AI grading, the chunking calls and the saved lesson. It
        /// is replaced only by ClearContent, or in Next when it is empty.
        /// </summary>
        private string _lessonUid = Guid.NewGuid().ToString();
        private string _langTarget = AppSettings.LangTarget;
        /// <summary>
        /// Set only by AutoChunkingAsync, and only when the text looks like a dialog. Otherwise it
        /// keeps its earlier value, which AiChunkingAsync then reads.
        /// </summary>
        private bool _isDialog;
        private List<LessonItem> _lessonSentences;
        private string[] files;
        private int index;
        private string current_file;

        string path = @"C:\Users\USER\Desktop\Renrelio\文件\YT\";
        string path_vtt = @"C:\Users\USER\Desktop\Renrelio\文件\YT\Vtt\";
        string path_temp = @"C:\Users\USER\Desktop\Renrelio\文件\YT\tempfiles\";
        string path_f = @"C:\Users\USER\Desktop\Renrelio\文件\YT\files\";
        string path_dump = @"C:\Users\USER\Desktop\Renrelio\文件\YT\dumpfiles\";
        string path_c = @"C:\Users\USER\Desktop\Renrelio\文件\YT\Contexts\";
        string fileTitle = @"C:\Users\USER\Desktop\Renrelio\文件\YT\TitleList.txt";

        /// <summary>
        /// Starts a new lesson with a new uid and blank fields. Duration, _isDialog and
        /// _lessonSentences are not reset here.
        /// </summary>
        public void ClearContent()
        {
            _lessonUid = Guid.NewGuid().ToString();
            Title = "";
            SourceUrl = "";
            SubTitle = "";
            Level = "";
        }

        public ImportYTSubtitleViewModel(
            IAILanguageLevelResponsesService aiLanguageLevelService,
            YouTubeApiClient ytClient,
            IAIChunkingService aiChunkingService,
            ITranslatorExtrasClient extraTranslator)
        {
            _aiLanguageLevelService = aiLanguageLevelService;
            _ytClient = ytClient;
            _aiChunkingService = aiChunkingService;
            _extraTranslator = extraTranslator;
        }

        /// <summary>
        /// Reads a tab-separated file into a map from the first column to the second. Blank lines
        /// and lines without a tab are skipped, and columns after the second are ignored. For a
        /// repeated key the first line wins, so "k\tA" followed by "k\tB" keeps "A". File.ReadLines
        /// throws if the file does not exist.
        /// </summary>
        public static Dictionary<string, string> Load(string filePath)
        {
            var map = new Dictionary<string, string>();

            foreach (var line in File.ReadLines(filePath))
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                var parts = line.Split('\t');

                if (parts.Length < 2)
                    continue;

                var key = parts[0].Trim();
                var value = parts[1].Trim();

                if (!map.ContainsKey(key))
                    map.Add(key, value);
            }

            return map;
        }

        [RelayCommand]
        private async Task ImportYoutubeAsync(CancellationToken ct = default)
        {
            try
            {
                // Title, SubTitle and Level are blanked before the import, so a failed or aborted
                // import leaves them empty rather than showing the previous video. _langTarget is
                // refreshed here from the current settings.
                IsBusy = true;
                _langTarget = AppSettings.LangTarget;
                Level = "";
                Title = "";
                SubTitle = "";
                await Next(ct);
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlertAsync("Alert", "無法匯入影片", "OK");
                LogHelper.Error(ex.Message ?? "");
            }
            // Placed after the try/catch, so IsBusy is cleared on success and on failure alike.
            IsBusy = false;
        }

        private async Task Next(CancellationToken ct = default)
        {
            // Each failed check shows an alert and returns without throwing, so the caller's catch
            // only handles unexpected errors.
            if (!await ValidateSourceUrl()) return;

            if (string.IsNullOrEmpty(_lessonUid))
                _lessonUid = Guid.NewGuid().ToString();

            var videoId = YTUrlHelper.GetVideoId(SourceUrl);
            if (string.IsNullOrEmpty(videoId))
            {
                await Shell.Current.DisplayAlertAsync("Alert", "不是正確的Youtube url", "OK");
                return;
            }

            var lang = AppSettings.LangTarget;
            var ytParam = new SubtitleImportRequest(videoId, lang, _lessonUid, true);
            var ytResult = await _ytClient.ImportAsync(UserSession.Instance.AccessToken, ytParam);

            if (!ytResult.Success)
            {
                await Shell.Current.DisplayAlertAsync("Alert", "無法匯入", "OK");
                return;
            }

            SubTitle = ytResult.Article;
            Title = ytResult.Title;
            // A missing Duration becomes "", so SaveAsync never passes a null duration.
            Duration = ytResult.Duration ?? "";

            if (SubTitle == null)
            {
                await Shell.Current.DisplayAlertAsync("Alert", "無法取得字幕", "OK");
                return;
            }

            // Only a prefix is sent for grading: a 1200-character subtitle sends its first 500
            // characters, while a 300-character one is sent whole.
            var length = SubTitle.Length > 500 ? 500 : SubTitle.Length;
            var shortContext = SubTitle.Substring(0, length);
            var answer = await _aiLanguageLevelService.GetLanguageLevelAsync(
                _lessonUid, shortContext, _langTarget, AppSettings.AIModel);

            Level = answer;
        }

        private async Task<bool> ValidateSourceUrl()
        {
            if (string.IsNullOrEmpty(SourceUrl))
            {
                await Shell.Current.DisplayAlertAsync("Alert", "SourceUrl 不可空白", "OK");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Detects the language from at most the first 100 characters. An empty result means
        /// detection failed. Any code other than _langTarget, which is taken at the last YouTube
        /// import or at construction, rejects the text.
        /// </summary>
        private async Task<bool> ValidateContent()
        {
            if (string.IsNullOrEmpty(SubTitle))
            {
                await Shell.Current.DisplayAlertAsync("Alert", "內容不可空白", "OK");
                return false;
            }
            var shortContext = SubTitle.Length > 100 ? SubTitle.Substring(0, 100) : SubTitle;
            var lang = await _extraTranslator.DetectAsync(shortContext);
            if (lang == "")
            {
                await Shell.Current.DisplayAlertAsync("Alert", "無法判別語言, 請重新輸入", "OK");
                return false;
            }
            if (lang != _langTarget)
            {
                await Shell.Current.DisplayAlertAsync("Alert", "您輸入的內容不是目前的學習語言, 請先更換學習語言", "OK");
                return false;
            }
            return true;
        }

        [RelayCommand]
        private async Task AutoChunkingAsync(CancellationToken ct = default)
        {
            try
            {
                if (!await ValidateContent()) return;

                // The dialog question is asked only when the text looks like a dialog. If it does
                // not, _isDialog stays as it was.
                if (SubTitle.IsDialog())
                {
                    bool answer = await Shell.Current.DisplayAlertAsync("Confirmation", "是否為對話?", "Yes", "No");
                    _isDialog = answer;
                }

                // IsBusy is set only after validation and the dialog question, so the language
                // detection runs without the busy indicator.
                IsBusy = true;

                string[] translations = null;
                if (_isDialog)
                {
                    (translations, _, _) = await RenraVel.Helpers.LessonImportHelper.PrepareDialogAsync(_lessonUid, SubTitle);
                }
                else
                {
                    (translations, _, _) = await RenraVel.Helpers.LessonImportHelper.PrepareArticleAsync(_lessonUid, SubTitle);
                }

                // The prepared lines replace the editable subtitle, joined by JoinLinesAsContext.
                SubTitle = translations.JoinLinesAsContext();
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlertAsync("Alert", "無法Chunking", "OK");
                LogHelper.Error(ex.Message ?? "");
            }
            IsBusy = false;
        }

        [RelayCommand]
        private async Task AiChunkingAsync(CancellationToken ct = default)
        {
            if (!await ValidateContent()) return;

            try
            {
            IsBusy = true;
            // Which lesson type is used depends on the last AutoChunkingAsync answer, because this
            // command never asks itself.
            LessonType lessonType = _isDialog ? LessonType.Dialogue : LessonType.Article;

            // The text is sent in pieces of up to 3000 characters.
            _lessonSentences = await _aiChunkingService.AnalyzeAndCreateLessonItemsV2Async(lessonUid: _lessonUid, langTarget: _langTarget, langNative: AppSettings.LangNative, contextRaw: SubTitle, lessonType: lessonType, model: "gpt-4o-mini", maxCharsPerPart: 3000, ct: ct);

            // Dialog items are passed with a speaker selector as well as the chunk selector;
            // article items get only the chunk selector.
            if (_isDialog)
            {
                await RenraVel.Helpers.LessonImportHelper.PrepareDialogFromItemsAsync(_lessonUid,
                _lessonSentences,
                s => s.TargetChunks,
                s => s.Speaker,
                null,
                null,
                _langTarget,
                ct);
            }
            else
            {
                await RenraVel.Helpers.LessonImportHelper.PrepareArticleFromItemsAsync(_lessonUid,
                _lessonSentences,
                s => s.TargetChunks,
                null,
                null,
                _langTarget,
                ct);
            }

            // Each item becomes one line, prefixed with its speaker when it has one: Speaker "A"
            // with chunks "Hi there" gives "A: Hi there", and an item with no speaker gives just
            // "Hi there".
            var translations = _lessonSentences.Select(s => string.IsNullOrEmpty(s.Speaker) ? s.TargetChunks : $"{s.Speaker}: {s.TargetChunks}");

            SubTitle = string.Join("\n", translations);
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlertAsync("Alert", "無法Chunking", "OK");
                LogHelper.Error(ex.Message ?? "");
            }
            IsBusy = false;
        }

        [RelayCommand]
        private async Task SaveAsync(CancellationToken ct = default)
        {
            if (!await ValidateContent()) return;

            // The lesson view model is resolved from the app's service provider and cleared before
            // it receives this lesson's uid, URL, title, text, duration and level.
            var vm = App._serviceProvider.GetRequiredService<ImportLessonViewModel>();
            vm.ClearContent();
            vm.SetContext(_lessonUid, SourceUrl, Title, SubTitle, Duration, Level);
            vm.SourceUrl = SourceUrl;
            var importPage = new RenraVel.Views.ImportLessonPage(vm);
            await Shell.Current.Navigation.PushAsync(importPage);
        }

        [RelayCommand]
        private async Task CancelAsync(CancellationToken ct = default)
        {
            // ".." navigates back to the previous page in the Shell stack.
            await Shell.Current.GoToAsync("..");
        }
    }
}

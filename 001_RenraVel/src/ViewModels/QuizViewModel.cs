/*
 * Runs a timed multiple-choice quiz over one session's questions and hands control to the next
 * study step when they run out. InitializeAsync loads the questions and shows the first one.
 * SelectOption, then Submit, then Next repeats for each question, with Next calling ShowNextAsync
 * to advance. A stopwatch times each question, and Submit turns correctness plus time into a grade
 * from 1 to 4. That grade drives the feedback text, the recorded attempt and, for questions linked
 * to a source row, the SRS review. OptionVm keeps the fixed four option slots and switches their
 * colors between default, selected and revealed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Domain.Entities;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services;
using Microsoft.Maui.ApplicationModel;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace RenraVel.ViewModels
{
    public partial class QuizViewModel : ObservableObject
    {
        private readonly IStudyRunCoordinator _studyRunCoordinator;
        private readonly IStudyNavigator _studyNavigator;
        private readonly ISrsStateLocalService _srsService;
        private readonly IQuizService _quizService;
        [ObservableProperty] private string sessionUid = string.Empty;
        [ObservableProperty] private int _currentIndex;
        [ObservableProperty] private string progressText = string.Empty;
        [ObservableProperty] private string elapsedText = "00:00";
        [ObservableProperty] private string title = "Quiz";
        [ObservableProperty] private string stemHtmlWrapped = "";
        // 生命週期 ViewModel 建立 Option
        public ObservableCollection<OptionVm> Options { get; } = new()
        {
            new OptionVm(),
            new OptionVm(),
            new OptionVm(),
            new OptionVm(),
        };
        [ObservableProperty] private bool areOptionsEnabled = true;
        [ObservableProperty] private bool canSubmit;
        [ObservableProperty] private bool canGoNext;
        [ObservableProperty] private string feedback = string.Empty;
        private List<QuizQuestion> _questions = new();
        private QuizQuestion? _current;
        private int? _selectedIndex;
        private readonly Stopwatch _stopwatch = new();
        /// <summary>
        /// A correct answer in 7 s or less grades Easy (4), 18 s or more grades Hard (2), and
        /// anything in between grades Good (3).
        /// </summary>
        private const int FastThresholdSec = 7;
        private const int SlowThresholdSec = 18;
        /// <summary>
        /// Cancelling this stops the current ElapsedText ticker loop; StartTimer replaces it for
        /// each question.
        /// </summary>
        private CancellationTokenSource? _tickCts;
        public QuizViewModel(
            IStudyRunCoordinator studyRunCoordinator,
            IStudyNavigator studyNavigator,
            ISrsStateLocalService srsService, IQuizService quizService)
        {
            _studyRunCoordinator = studyRunCoordinator;
            _studyNavigator = studyNavigator;
            _srsService = srsService;
            _quizService = quizService;
        }
        
        public async Task InitializeAsync(string sessionUid, string? title = null, CancellationToken ct = default)
        {
            SessionUid = sessionUid;
            if (!string.IsNullOrWhiteSpace(title)) Title = title;
            _questions = await _quizService.GetSessionQuestionsAsync(sessionUid, ct);
            // Starts at -1 so the increment in ShowNextAsync lands on index 0.
            _currentIndex = -1;
            await ShowNextAsync();
        }

        private async Task ShowNextAsync()
        {
            // Per-question UI state is cleared before the bounds check, so both the end-of-session
            // path and a new question start from this state.
            _currentIndex++;
            _selectedIndex = null;
            CanGoNext = false;
            Feedback = string.Empty;
            AreOptionsEnabled = true;
            CanSubmit = false;
            // After the last question, the index is clamped back to the last valid entry (or -1
            // when no questions were loaded) and options stay disabled while the coordinator picks
            // the next step.
            if (_currentIndex >= _questions.Count)
            {
                _currentIndex = _questions.Count - 1;
                AreOptionsEnabled = false;
                var step = await _studyRunCoordinator.MoveNextAsync();
                await _studyNavigator.GoToAsync(step);
                return;
            }
            _current = _questions[_currentIndex];
            ProgressText = $"Q {_currentIndex + 1} / {_questions.Count}";
            StemHtmlWrapped = WrapHtml(_current.StemHtml);
            for (int i = 0; i < 4; i++)
            {
                // First throws if a question has no option with this Index, so each question needs
                // options indexed 0 through 3.
                var opt = _current.Options.First(x => x.Index == i);
                // Options are shown as plain text, while the stem is rendered as a full HTML page.
                Options[i].DisplayText = HtmlHelper.ToPlain(opt.ContentHtml);
            }
            StartTimer();
            await Task.CompletedTask;
        }
        private static string WrapHtml(string innerHtml)
        {
            // The doubled braces escape CSS braces inside the interpolated string; `.stem *`
            // forces inner markup to inherit the enlarged 28px font.
            return $@"<html><head>{$@"<meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
<style>
  html,body{{margin:0;padding:0;background:#222;color:#eee;font-family:-apple-system,BlinkMacSystemFont,Segoe UI,Roboto,system-ui;}}
  .stage{{min-height:160px;display:flex;align-items:center;justify-content:center;padding:12px;}}
  .stem{{font-size:28px; line-height:1.6; text-align:center;}}
  .stem *{{font-size:inherit !important;}} /* 內文同步放大 */
  mark{{background:#ffec99;color:#222;padding:0 .2em;border-radius:.2em;}}
</style>"}</head><body><div class=""stage""><div class=""stem"">{innerHtml}</div></div></body></html>";
        }

        private void StartTimer()
        {
            _stopwatch.Reset();
            _stopwatch.Start();
            // The previous ticker is cancelled first, so only one loop updates ElapsedText at a
            // time.
            _tickCts?.Cancel();
            _tickCts = new CancellationTokenSource();
            var token = _tickCts.Token;
            _ = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    // ElapsedText is a bound property, so it is set on the main thread rather than
                    // the Task.Run thread.
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        var ts = _stopwatch.Elapsed;
                        // Minutes are uncapped; for example, 75.4 s gives TotalMinutes 1 and
                        // Seconds 15, so "01:15".
                        ElapsedText = $"{(int)ts.TotalMinutes:00}:{ts.Seconds:00}";
                    });
                    // Cancelling the token makes this delay throw, which ends the loop; the task
                    // itself is discarded.
                    await Task.Delay(250, token);
                }
            }, token);
        }
        /// <summary>
        /// Returns the milliseconds spent on the current question and stops the on-screen ticker at
        /// that value.
        /// </summary>
        private int StopTimerGetMs()
        {
            _tickCts?.Cancel();
            _stopwatch.Stop();
            return (int)_stopwatch.ElapsedMilliseconds;
        }

        [RelayCommand]
        private void SelectOption(string indexParam)
        {
            // Options are disabled after Submit, so later taps cannot change a graded answer.
            if (!AreOptionsEnabled) return;
            // The command parameter arrives as a string; a non-numeric one is ignored.
            if (!int.TryParse(indexParam, out var idx)) return;
            _selectedIndex = idx;

            for (int i = 0; i < 4; i++)
            {
                Options[i].IsSelected = (i == idx);
                Options[i].ApplySelectionStyle();
            }
            CanSubmit = true;
        }

        [RelayCommand]
        private async Task Submit()
        {
            if (_current == null || _selectedIndex == null) return;
            // The timer stops before grading, so the time spent recording the attempt is not
            // counted.
            int elapsedMs = StopTimerGetMs();
            bool isCorrect = (_selectedIndex.Value == _current.CorrectIndex);
            int grade = InferGrade(isCorrect, elapsedMs);
            AreOptionsEnabled = false;
            CanSubmit = false;
            CanGoNext = true;
            Feedback = BuildFeedback(isCorrect, grade, _current);
            // 呈現答題結果
            int correctIdx = _current.CorrectIndex;
            for (int i = 0; i < 4; i++)
            {
                bool isSelected = (_selectedIndex.Value == i);
                bool isCorrectOption = (i == correctIdx);
                Options[i].RevealResult(isSelected, isCorrectOption);
            }
            // 記錄
            await _quizService.RecordAttemptAsync(
                questionUid: _current.QuestionUid,
                selectedIndex: _selectedIndex.Value,
                isCorrect: isCorrect,
                grade: grade,
                elapsedMs: elapsedMs);
            // The SRS review applies only when the question carries both a source table and a
            // source id; otherwise only the attempt is recorded.
            if (!string.IsNullOrWhiteSpace(_current.SourceTable) &&
                !string.IsNullOrWhiteSpace(_current.SourceId))
            {
                // The 1–4 grade from InferGrade is cast directly to FsrsGrade.
                await _srsService.ApplyReviewAsync(
                    userId: UserSession.Instance.UserId,
                    sourceTable: _current.SourceTable,
                    sourceId: _current.SourceId,
                    grade: (FsrsGrade)grade,
                    now: DateTime.UtcNow,
                    lexemeKey: null);
            }
        }
        [RelayCommand]
        private async Task Next()
        {
            // 重置選項樣式
            for (int i = 0; i < 4; i++)
            {
                // Reveal colors from Submit are cleared before the next question reuses the same
                // four option objects.
                Options[i].ResetStyle();
            }
            await ShowNextAsync();
        }
        private static int InferGrade(bool isCorrect, int elapsedMs)
        {
            if (!isCorrect) return 1; // Again
            // Integer division truncates and Max raises sub-second answers to 1. For example, 7999
            // ms gives 7 (Easy), 500 ms gives 1 (Easy), 12000 ms gives 12 (Good) and 18000 ms
            // gives 18 (Hard).
            int sec = Math.Max(1, elapsedMs / 1000);
            if (sec <= FastThresholdSec) return 4; // Easy
            if (sec >= SlowThresholdSec) return 2; // Hard
            return 3; // Good
        }
        private static string BuildFeedback(bool isCorrect, int grade, QuizQuestion q)
        {
            var tag = isCorrect ? "✅ Correct" : "❌ Wrong";
            // The labels match the grades from InferGrade; any other value prints as its number.
            var gradeStr = grade switch
            {
                1 => "Again",
                2 => "Hard",
                3 => "Good",
                4 => "Easy",
                _ => grade.ToString()
            };
            var exp = string.IsNullOrWhiteSpace(q.ExplanationHtml)
                ? ""
                : HtmlHelper.ToPlain(q.ExplanationHtml);
            // The plain-text explanation, if any, follows the grade label directly.
            return $"{tag} • Grade: {gradeStr}{exp}";
        }
    }

    public partial class OptionVm : ObservableObject
    {
        private static readonly Microsoft.Maui.Graphics.Color DefaultBg = Microsoft.Maui.Graphics.Color.FromArgb("#2F2F2F");
        private static readonly Microsoft.Maui.Graphics.Color DefaultText = Microsoft.Maui.Graphics.Colors.White;
        private static readonly Microsoft.Maui.Graphics.Color SelectedBg = Microsoft.Maui.Graphics.Color.FromArgb("#3F4F6F");
        private static readonly Microsoft.Maui.Graphics.Color CorrectBg = Microsoft.Maui.Graphics.Color.FromArgb("#256D1B");
        private static readonly Microsoft.Maui.Graphics.Color IncorrectBg = Microsoft.Maui.Graphics.Color.FromArgb("#7A1F1F");

        [ObservableProperty] private string displayText = string.Empty;
        /// <summary>
        /// New options start in the default style; ResetStyle restores these values.
        /// </summary>
        [ObservableProperty] private Microsoft.Maui.Graphics.Color background = DefaultBg;
        [ObservableProperty] private Microsoft.Maui.Graphics.Color textColor = DefaultText;
        [ObservableProperty] private bool isSelected;

        public void ResetStyle()
        {
            IsSelected = false;
            Background = DefaultBg;
            TextColor = DefaultText;
        }

        public void ApplySelectionStyle()
        {
            // Only the selection color changes here; SelectOption calls this on every option, so
            // the previous choice goes back to default.
            Background = IsSelected ? SelectedBg : DefaultBg;
            TextColor = DefaultText;
        }

        public void RevealResult(bool isSelected, bool isCorrect)
        {
            // The correct option always turns green, even when it was not chosen. A chosen wrong
            // option turns red, and the rest stay default: picking 1 when 3 is correct colors 1
            // red and 3 green.
            Background = isCorrect ? CorrectBg : (isSelected ? IncorrectBg : DefaultBg);
            TextColor = DefaultText;
        }
    }
}

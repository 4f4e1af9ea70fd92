/*
 * Loads a lesson's pronunciation items, turns each into a PronEntry (key, displayed IPA, IPA for
 * speech, example words) and voices them through TTSService. InitializeAsync first fills Entries
 * from the list returned directly, and the callback it passes re-fetches, rebuilds Entries,
 * selects the first entry and sets initialized. Selecting an entry plays it once initialized,
 * unless play-all is running; in that case the selection moves _selectedIndex, which the play-all
 * loop reads as the next entry. TogglePlayAllAsync starts RunPlayAllAsync in the background under
 * a CancellationTokenSource that StopPlayAll cancels. PlayKey and PlayExample raise IsBusy around
 * each speech call.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Contracts.Helpers;
using Zalrator.Domain.Entities;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services;
using RenraVel.Services.LocalServices;
using System.Collections.ObjectModel;

namespace RenraVel.ViewModels
{
    public partial class LessonItemPronViewModel : ObservableObject
    {
        private readonly TTSService _ttsService;
        private readonly ILessonItemLocalService _lessonItemService;
        // 當前課程
        [ObservablePropertyAttribute]
        private LessonWrapper? currentLesson;
        // SRS 音標或字母
        public ObservableCollection<PronEntry> Entries { get; } = new();
        [ObservablePropertyAttribute]
        private PronEntry? selectedEntry;
        /// <summary>
        /// Index of the entry the play-all loop plays next, or -1 for none; both SelectItem and the
        /// loop read and write it.
        /// </summary>
        private volatile int _selectedIndex = -1;

        private Task? _playAllTask;
        [ObservablePropertyAttribute]
        private bool isBusy;
        /// <summary>
        /// Token source of the current play-all run; RunPlayAllAsync compares its own token against
        /// it before resetting shared state.
        /// </summary>
        private CancellationTokenSource? _playAllCts;

        [ObservablePropertyAttribute]
        private bool isPlaying;

        [ObservablePropertyAttribute]
        private string playIcon = "▶️";
        [ObservablePropertyAttribute]
        private string? voice;
        [ObservablePropertyAttribute]
        private bool toPlayExample;
        [ObservablePropertyAttribute]
        private bool toSpell;
        /// <summary>
        /// Provider name passed to VoiceHelper and to every PlayTextAsync call.
        /// </summary>
        private string _ttsProvider = "Azure";
        /// <summary>
        /// Gates auto-play on selection; set only by the refresh callback when entries exist, or
        /// through Initialized.
        /// </summary>
        private bool initialized;
        public LessonItemPronViewModel(TTSService ttsService,
             ILessonItemLocalService lessonItemService)
        {
            _ttsService = ttsService;
            _lessonItemService = lessonItemService;

        }
        public bool Initialized { set => initialized = value; get => initialized; }
        // ------------------------------
        // 主邏輯
        // ------------------------------
        partial void OnSelectedEntryChanged(PronEntry? value) => SelectItem(value);

        /// <summary>
        /// When the loop plays index i it has already advanced _selectedIndex to i+1, so the
        /// SelectedEntry change it causes arrives here with idx+1 == _selectedIndex and leaves the
        /// index alone. Example: the loop plays entry 3 and the index is 4, so nothing changes; a
        /// user picking entry 7 sets the index to 7, which plays after the current one.
        /// </summary>
        public async Task SelectItem(PronEntry? value)
        {
            if (value is null)
            {
                return;
            }
            if (!IsPlaying)
            {
                if (initialized)
                    if (value != null)
                    {
                        // Not awaited, so selection returns before the audio ends.
                        _ = Play(value);
                    }
            }
            else
            {
                var idx = Entries.IndexOf(value);
                if (idx < 0)
                {
                    return;
                }
                // 將 running index 設為「下一個要播放」
                if (idx + 1 !=  _selectedIndex)  // ✅ 不需鎖
                {
                    _selectedIndex = idx;
                }
            }
        }
            
        /// <summary>
        /// Plays the key and then, while ToPlayExample is on, each example in order, one after
        /// another; ToPlayExample is read again for every example.
        /// </summary>
        async Task Play(PronEntry entry)
        {
            await PlayKey(entry);
            foreach (var example in entry.Examples)
            {
                if (ToPlayExample)
                {
                    await PlayExample(example);
                }
            }
        }
        public async Task InitializeAsync()
        {
            if (CurrentLesson is null) return;
            IsBusy = true;

            var userId = UserSession.Instance.UserId;
            var lessonUid = CurrentLesson.LessonUid;
            var langTarget = CurrentLesson.Lesson.LangTarget;
            // The native language is passed as an empty string.
            var langNative = "";

            // Only the callback selects the first entry and sets initialized; the list returned
            // here just fills Entries.
            var list = await _lessonItemService.GetListByLessonAsync(userId, lessonUid, langTarget, langNative, async () =>
            {
                // backend 新資料到也可更新
                var newList = await _lessonItemService.GetListByLessonAsync(userId, lessonUid, langTarget, langNative, ct: default);
                await RefreshListAsync(newList);
                if (Entries.Count > 0)
                {
                    _selectedIndex = 0;
                    // Setting SelectedEntry runs SelectItem, but initialized is still false at
                    // that point, so nothing plays until the next selection.
                    SelectedEntry = Entries[_selectedIndex];
                    initialized = true;
                }

                IsBusy = false;
            });

            // 只用本地資料
            await RefreshListAsync(list);
            // This path leaves the selection and initialized unchanged.
            IsBusy = false;
        }

        private async Task RefreshListAsync(List<LessonItem> list)
        {
            // Keeps only items whose pronunciation type matches the lesson's type, ordered by
            // OrderNo.
            var pronType = MapLessonTypeToPronunciationType(CurrentLesson.LessonType);
            var filtered = list
                .Where(i => i.PronunciationType == pronType)
                .OrderBy(i => i.OrderNo)
                .ToList();

            // Entries is rebuilt in place, so bound views see a clear followed by one add per
            // item.
            Entries.Clear();

            foreach (var item in filtered)
            {
                var entry = ParseEntryFromTargetChunks(item);
                Entries.Add(entry);
            }
        }

        /// <summary>
        /// Lesson types other than the three listed map to default(PronunciationType).
        /// </summary>
        private static PronunciationType MapLessonTypeToPronunciationType(LessonType lessonType)
        {
            return lessonType switch
            {
                LessonType.Letter => PronunciationType.Letter,
                LessonType.Phoneme => PronunciationType.Phoneme,
                LessonType.Phonics => PronunciationType.Phonics,
                _ => default
            };
        }

        /// <summary>
        /// Example: "Letter B#/b/#bat,bed" loses the "Letter " prefix and gives key "B", show "/b/"
        /// and examples "bat" and "bed"; for a Letter item the IPA is show and IpaTts stays empty.
        /// </summary>
        private static PronEntry ParseEntryFromTargetChunks(LessonItem item)
        {
            // 預期格式：<letter>#/ipa/#ex,ample,words
            var parts = (item.TargetChunks ?? "").Trim();
            if (parts.StartsWith("Letter ", StringComparison.OrdinalIgnoreCase))
                parts = parts.Substring("Letter ".Length).Trim();

            // Missing segments become empty strings, and segments after the third are ignored.
            var split = parts.Split('#').Select(p => p.Trim()).ToArray();
            string key = split.Length > 0 ? split[0] : "";
            string show = split.Length > 1 ? split[1] : "";
            string examplesRaw = split.Length > 2 ? split[2] : "";

            // Empty example words, such as those between two commas, are dropped.
            var examples = new ObservableCollection<PronExampleItem>(
                (examplesRaw.Split(',', StringSplitOptions.RemoveEmptyEntries)
                           .Select(x => x.Trim())
                           .Where(x => x.Length > 0))
                .Select(x => new PronExampleItem(x)));
            string ipa = "";
            string ipa_tts = "";

            switch (item.PronunciationType)
            {
                case PronunciationType.Letter: // 音標
                    ipa = show;

                    break;
                // Phoneme items carry their IPA in the key segment; the key is replaced by the
                // slash-wrapped IPA and show stays as read.
                case PronunciationType.Phoneme: // 母音KEY值是字母，IPA存在於ipa值
                    ipa = key;
                    (ipa,ipa_tts) = ParseIpa(ipa);
                    key = ipa;
                    break;
                // Phonics items carry their IPA in the show segment; show is replaced by the
                // slash-wrapped IPA and the key stays.
                case PronunciationType.Phonics: // 子音KEY值是IPA存在於Show值
                    ipa = show;
                    (ipa, ipa_tts) = ParseIpa(ipa);
                    show=ipa;
                    break;
            }
            return new PronEntry
            {
                Key = key,
                Show = show,
                Ipa = ipa,
                IpaTts = ipa_tts,
                Examples = examples,
                Entity = item
            };
        }
        /// <summary>
        /// Removes every slash, then splits on commas: "/æ,a/" gives ("/æ/", "a"), and parts after
        /// the second are ignored. With no comma the speech value is the unmodified input, slashes
        /// included: "/æ/" gives ("/æ/", "/æ/").
        /// </summary>
        private static (string ipa,string tts) ParseIpa(string ipa)
        {
            var ipa_tts = "";
            var _ipa = ipa.Replace("/", "");
            if (!_ipa.Contains(','))
            {
                return ( "/" + _ipa + "/", ipa);
            }


            var parts = _ipa.Split(',', StringSplitOptions.None);
            ipa = parts[0];
            ipa_tts = parts[1];
            return ("/" + ipa + "/",
                ipa_tts);
        }
        /// <summary>
        /// Throws when no lesson is set; the target voice is the first voice VoiceHelper lists for
        /// AppSettings.LangTarget under the provider.
        /// </summary>
        private PronTtsContext BuildTtsContext()
        {
            if (CurrentLesson is null)
                throw new InvalidOperationException("Lesson is null");

            var targetVoice = VoiceHelper.GetVoiceByLanguage(
                _ttsProvider,
                AppSettings.LangTarget,
                index: 0).Value;

            var nativeVoice = VoiceHelper.GetVoiceByLanguage(
                _ttsProvider,
                AppSettings.LangNative,
                index: -1).Value;

            return new PronTtsContext(
                LessonUid: CurrentLesson.LessonUid,
                TtsProvider: _ttsProvider,
                TargetVoice: targetVoice
            );
        }
        // ------------------------------
        // 停止 / 執行
        // ------------------------------
        public void StopPlayAll()
        {
            // Does nothing when play-all is not running.
            if (!IsPlaying) return;
            // Resetting to -1 makes the next start begin at the first entry.
            _selectedIndex = -1;
            // The loop sees the cancellation at its while check or before an example; a key that
            // is already being voiced is not cut off, since PlayKey takes no token.
            _playAllCts?.Cancel();
            IsPlaying = false;
            PlayIcon = "▶️";
        }
        [RelayCommand]
        private  Task TogglePlayAllAsync()
        {
            if (IsPlaying)
            {
                StopPlayAll();
                return Task.CompletedTask;
            }

            _playAllCts = new CancellationTokenSource();
            IsPlaying = true;
            PlayIcon = "⏸️";

            // Resumes at the current index if it is valid, for example after a selection during an
            // earlier run; otherwise starts at entry 0.
            if (_selectedIndex < 0 || _selectedIndex >= Entries.Count)
                _selectedIndex = 0;

            _playAllTask = RunPlayAllAsync(_playAllCts.Token);

            return Task.CompletedTask; // ✅ 立刻回，UI 不會 pending
        }
        private async Task RunPlayAllAsync(CancellationToken ct)
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    if (_selectedIndex < 0 || _selectedIndex >= Entries.Count)
                    {
                        break;
                    }
                    var entry = Entries[_selectedIndex];
                    // Advanced before SelectedEntry is set so that SelectItem recognises the
                    // loop's own selection.
                    _selectedIndex++;
                    SelectedEntry = entry;
                    await PlayKey(entry);
                    if (ToPlayExample)
                        foreach (var example in entry.Examples)
                        {
                            ct.ThrowIfCancellationRequested();
                            await PlayExample(example);
                        }
                }
                // At the end of the list StopPlayAll cancels this run's own token and resets the
                // index to -1.
                if (!ct.IsCancellationRequested)
                    StopPlayAll();
            }
            catch (OperationCanceledException)
            {
                // 正常停止，不當錯誤
            }
            finally
            {
                // If a new run has replaced _playAllCts, this older run leaves the new run's flags
                // and token source alone; only the current run disposes and clears them.
                if (_playAllCts?.Token == ct)
                {
                    IsPlaying = false;
                    IsBusy = false;
                    _playAllCts?.Dispose();
                    _playAllCts = null;

                    PlayIcon = "▶️";
                }
            }
        }
    
        [RelayCommand]
        private async Task PlayKeyAsync()
        {
            await PlayKey(SelectedEntry);
        }

        // ------------------------------
        // 新增：播放例句指令
        // ------------------------------
        [RelayCommand]
        private async Task PlayExampleAsync(PronExampleItem? example)
        {
            await PlayExample(example);
        }

        // ------------------------------
        // 內部播放字音與例句
        // ------------------------------
        private async Task PlayKey(PronEntry? entry)
        {
            // An entry that is null or has an empty key plays nothing.
            if (string.IsNullOrEmpty(entry?.Key))
                return;

            IsBusy = true;
            try
            {
                var ctx = BuildTtsContext();
                Voice = ctx.TargetVoice;
                var key = entry.Key.Trim();
                var ipa = entry.IpaTts;
                // Letter items speak the first character as plain text; Phoneme and Phonics items
                // speak SSML built from IpaTts, passing true as the last argument; other types
                // play nothing.
                switch (entry.Entity.PronunciationType)
                {
                    case PronunciationType.Letter: // 字母
                         key = key.Substring(0, 1);
                        await _ttsService.PlayTextAsync(
                            ctx.LessonUid,      // ✅ LessonUid（語言會由 LessonUid 前 2 碼推導）
                            ctx.TtsProvider,    // "Azure"
                            key,
                            ctx.TargetVoice);
                        break;
                    case PronunciationType.Phoneme: // 母音
                        // Vowels are voiced through their first example word together with the
                        // IPA; an entry with no examples falls back to its key.
                        var tts = TtsHelper.SsmlLetterSound(entry.Examples.Count > 0 ? entry.Examples[0].Text : key, ipa);
                        // The sound fragment is wrapped in a speak element with the target
                        // language and voice.
                        tts = TtsHelper.WrapSpeak(AppSettings.LangTarget, ctx.TargetVoice, tts);
                        await _ttsService.PlayTextAsync(
                            ctx.LessonUid,      // ✅ LessonUid（語言會由 LessonUid 前 2 碼推導）
                            ctx.TtsProvider,    // "Azure"
                             tts,
                            ctx.TargetVoice, true);
                        break;
                    case PronunciationType.Phonics: // 子音
                        // Consonants are voiced through their key together with the IPA.
                        tts = TtsHelper.SsmlLetterSound(key, ipa);
                        tts = TtsHelper.WrapSpeak(AppSettings.LangTarget, ctx.TargetVoice, tts);
                        await _ttsService.PlayTextAsync(
                            ctx.LessonUid,      // ✅ LessonUid（語言會由 LessonUid 前 2 碼推導）
                            ctx.TtsProvider,    // "Azure"
                             tts,
                            ctx.TargetVoice, true);
                        break;
                }
            }
            finally
            {
                // Cleared even when speech fails; when calls overlap, the first one to finish
                // clears it.
                IsBusy = false;
            }
        }
        private async Task PlayExample(PronExampleItem? example)
        {
            // Returns without speaking unless a lesson, a selected entry and an example are all
            // present.
            if (CurrentLesson is null || SelectedEntry is null || example is null)
                return;

            IsBusy = true;
            try
            {
                var ctx = BuildTtsContext();
                var word = example.Text?.Trim();
                if (string.IsNullOrWhiteSpace(word)) return;
                // Hyphenated words are skipped entirely, even when spelling is on.
                if (word.Contains("-")) return;
                // When spelling is on, the letters are spoken before the whole word.
                if ( ToSpell)
                {
                     await _ttsService.PlayTextAsync(
                        ctx.LessonUid,      // ✅ LessonUid（語言會由 LessonUid 前 2 碼推導）
                        ctx.TtsProvider,    // "Azure"
                        Spell(word),
                        ctx.TargetVoice);
                }
                await _ttsService.PlayTextAsync(
                    ctx.LessonUid,      // ✅ LessonUid（語言會由 LessonUid 前 2 碼推導）
                    ctx.TtsProvider,    // "Azure"
                    word,
                    ctx.TargetVoice);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Joins the characters with spaces, so "cat" becomes "c a t" and is read letter by letter.
        /// </summary>
        private string Spell(string word)
        {
            return string.Join(" ", word.ToCharArray());
        }
    }
}

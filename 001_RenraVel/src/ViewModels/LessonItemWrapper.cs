/*
 * Wraps one lesson item for display, editing and spoken playback. On construction it loads base
 * texts from the entity and the official translation repository, overlays per-user overrides from
 * the resolver, and splits the merged target and native chunk strings on '／' into paired
 * ChunkItemVM rows. Edits to the Effective properties set IsModified, and the save command passes
 * them to the lesson item service with a flag computed from creator and owner checks, then
 * rebuilds the rows. The speak command reads playback settings from AppSettings and drives the TTS
 * service chunk by chunk or for the whole sentence, using a cancellation token source that each
 * new speak or Cancel call replaces.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Domain;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services;
using RenraVel.Services.LocalServices;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace RenraVel.ViewModels
{
    public partial class LessonItemWrapper : ObservableObject
    {
        readonly IUserItemViewResolver _resolver;
        readonly IOfficialTranslationRepository _official;

        /// <summary>
        /// Effective values hold the texts shown and edited: the user's override when one exists,
        /// otherwise the matching Official value; changing them sets IsModified through the partial
        /// hooks at the end of the class.
        /// </summary>
        [ObservableProperty] string effectiveTargetChunks = null!;
        [ObservableProperty] string effectiveNative = null!;
        [ObservableProperty] string effectiveNativeChunks = null!;
        [ObservableProperty] private string officialTargetChunks = string.Empty;
        [ObservableProperty] private string officialNative = string.Empty;
        [ObservableProperty] private string officialNativeChunks = string.Empty;

        public LessonItem Entity { get; }
        public ObservableCollection<ChunkItemVM> Chunks { get; }

        readonly ILessonItemLocalService _itemService;
        readonly IWordService _wordService;
        readonly ITranslationService _translationService;
        readonly TTSService _ttsService;
        string _langTarget;
        string _langNative;
        [ObservableProperty] private string itemMode = "";
        [ObservableProperty] private bool isWordOrPhraseMode;
        [ObservableProperty] private bool isArchivedOverall;
        [ObservableProperty] private bool showSpeaker;
        public string Heart => IsArchivedOverall ? "♥" : "♡";

        public string ItemUid => Entity.LessonItemUid;
        public LessonItemType ItemType => Entity.ItemType;
        public string Sentence => Entity?.Sentence?.Target;
        /// <summary>
        /// Speaker name followed by " : " for display in front of the line, or an empty string when
        /// no speaker is set.
        /// </summary>
        public string Speaker => !String.IsNullOrEmpty(Entity.Speaker) ? Entity.Speaker + " : " : "";

        public string Target => Entity.Target;
        public string TargetVoice => Entity.TargetVoice;
        public string Native => Entity.Native;
        public string NativeVoice => Entity.NativeVoice;

        string _targetVoice;
        string _nativeVoice;

        private bool _isPlaying;
        public bool IsPlaying
        {
            get => _isPlaying;
            set => SetProperty(ref _isPlaying, value);
        }

        /// <summary>
        /// Token source for the current playback; SpeakAsync cancels and replaces it on each call,
        /// and Cancel disposes and replaces it.
        /// </summary>
        CancellationTokenSource _cts = new();
        /// <summary>
        /// Set by the Effective change hooks and cleared at the end of LoadAsync and SaveItemAsync;
        /// SaveItemAsync writes nothing while it is false.
        /// </summary>
        private bool _isModified;
        public bool IsModified
        {
            get => _isModified;
            set => SetProperty(ref _isModified, value);
        }

        [ObservableProperty] private WordWrapper wordDetail;
        [ObservableProperty] private PhraseWrapper phraseDetail;
        public int CurrentIndex;

        public LessonItemWrapper(LessonItem entity,
            ILessonItemLocalService itemService, string langTarget, string langNative,
            IWordService wordService, ITranslationService translationService,
            TTSService ttsService,
            IUserItemViewResolver resolver,
            IUserItemViewWriter writer, IOfficialTranslationRepository official,
            string targetVoice, string nativeVoice)
        {
            Entity = entity;
            _resolver = resolver;
            _official = official;
            _itemService = itemService;
            _wordService = wordService;
            _translationService = translationService;
            _ttsService = ttsService;
            _langTarget = langTarget;
            _langNative = langNative;

            SpeakCommand = new AsyncRelayCommand(SpeakAsync);
            SaveItemCommand = new AsyncRelayCommand(SaveItemAsync);

            Chunks = new ObservableCollection<ChunkItemVM>();
            _ = AppSettings.TtsProvider;
            _targetVoice = targetVoice;
            _nativeVoice = nativeVoice;

            // LoadAsync starts here without being awaited, so the constructor returns before the
            // texts and Chunks are filled; they arrive later through property and collection
            // notifications.
            LoadAsync();
        }

        private static string? NormalizeChunks(string? s)
        {
            // Blank input gives null; otherwise every '／' separator is removed and the rest
            // trimmed, so " A／B " becomes "AB".
            if (string.IsNullOrWhiteSpace(s)) return null;
            var t = s.Replace("／", "");
            return t.Trim();
        }

        public async Task LoadAsync(CancellationToken ct = default)
        {
            var itemUid = Entity.LessonItemUid;
            var userId = Models.UserSession.Instance.UserId;
            var langNative = AppSettings.LangNative;

            // 1) ベース（コレクション/教材）
            OfficialTargetChunks = Entity?.TargetChunks ?? string.Empty;
            // Official native texts are fetched for the current native language; a null result is
            // stored as an empty string, so the Official values never hold null.
            OfficialNative = (await _official.GetNativeAsync(itemUid, langNative, ct)) ?? string.Empty;
            OfficialNativeChunks = (await _official.GetNativeChunksAsync(itemUid, langNative, ct)) ?? string.Empty;

            // 2) 個人差分（ユーザー）
            var uTarget = await _resolver.GetTargetChunksAsync(userId, itemUid, ct);
            var uText = await _resolver.GetNativeAsync(userId, itemUid, langNative, ct);
            var uChunks = await _resolver.GetNativeChunksAsync(userId, itemUid, langNative, ct);

            // 3) マージ：ユーザー > official > エンティティ既定
            EffectiveTargetChunks = uTarget ?? OfficialTargetChunks;
            EffectiveNative = uText ?? OfficialNative;
            EffectiveNativeChunks = uChunks ?? OfficialNativeChunks;

            // 4) チャンク行VMを作る（スピーカー表示条件はそのまま）
            Chunks.Clear();
            // With no target chunks, Chunks stays empty whatever the native chunks hold.
            if (!string.IsNullOrEmpty(EffectiveTargetChunks))
            {
                // Speaker icons on rows appear only for Sentence items while chunk-by-chunk
                // playback is enabled.
                bool showSpeaker = (Entity.ItemType == LessonItemType.Sentence) && AppSettings.ByChunk;
                var natives = (EffectiveNativeChunks ?? "").Split('／');
                int i = 0;
                foreach (var tgt in EffectiveTargetChunks.Split('／'))
                {
                    // Native parts are paired by index: target "A／B／C" with native "x／y" gives
                    // rows (A,x), (B,y), (C,""), and native parts beyond the target count are
                    // dropped.
                    string native = i < natives.Length ? (natives[i] ?? "") : "";
                    Chunks.Add(new ChunkItemVM(_ttsService, Entity.LessonUid,
                        tgt, _targetVoice, native, showSpeaker));
                    i++;
                }
            }

            // Setting the Effective values above fires the hooks that set IsModified, so the flag
            // is cleared last to mark freshly loaded data as unedited.
            IsModified = false;
        }

        public IAsyncRelayCommand SpeakCommand { get; }

        private async Task SpeakAsync()
        {
            // Cancelling the previous token first stops any playback loop that an earlier speak on
            // this item is still running.
            _cts.Cancel();
            _cts = new CancellationTokenSource();
            var ct = _cts.Token;

            // The whole target text is copied to the clipboard before playback starts.
            await Clipboard.SetTextAsync(this.Entity.Target);

            string ttsProvider = AppSettings.TtsProvider;
            // A non-empty entity voice is mapped with VoiceHelper.MapToWavenet when the provider
            // is "google" in any letter case and used as is for other providers; an empty entity
            // voice falls back to the voice given to the constructor.
            string tvoice = Entity.TargetVoice != "" ? (ttsProvider.ToLower() == "google" ? VoiceHelper.MapToWavenet(Entity.TargetVoice) : Entity.TargetVoice) : _targetVoice;

            if (AppSettings.ByChunk)
            {
                // Playback splits the entity's stored TargetChunks, which SaveItemAsync updates,
                // rather than EffectiveTargetChunks.
                var chunksTarget = (Entity.TargetChunks ?? string.Empty).Split('／');
                // Each chunk plays rpt times, at least once; with looping on, the service is also
                // asked to repeat rpt times per call.
                int rpt = Math.Max(AppSettings.RepeatFirst, 1);
                var loop = AppSettings.LoopSentence;
                do
                {
                    for (int i = 0; i < chunksTarget.Length; i++)
                    {
                        for (int ii = 0; ii < rpt; ii++)
                        {
                            await _ttsService.PlayTextAsync(
                                this.Entity.LessonUid,
                                ttsProvider,
                                chunksTarget[i], tvoice, false
                                , AppSettings.Speed, loop ? rpt : 1, AppSettings.PauseMs, true, ct: ct);
                            // If LoopSentence is switched off during looped playback, each
                            // remaining chunk plays once and the outer loop then ends.
                            if (loop && !AppSettings.LoopSentence) break;
                        }
                    }
                    // Without looping, one pass over all chunks ends playback; with it, passes
                    // repeat until LoopSentence is switched off.
                    if (!loop) break;
                } while (loop && AppSettings.LoopSentence);
            }
            else
            {
                // Whole-sentence mode counts plays: with looping off and RepeatFirst 3 the text
                // plays three times, while RepeatFirst 0 or 1 still plays once because the check
                // follows the first play.
                int rpt = 0;
                int repeat = AppSettings.RepeatFirst;
                var loop = AppSettings.LoopSentence;
                // With looping on, this runs until the token is cancelled by Cancel or a new
                // speak, or until LoopSentence is switched off.
                while (!ct.IsCancellationRequested)
                {
                    ct.ThrowIfCancellationRequested();
                    await _ttsService.PlayTextAsync(
                        this.Entity.LessonUid,
                        ttsProvider,
                        Entity.Target, tvoice, false
                        , AppSettings.Speed, 1, AppSettings.PauseMs, true, ct: ct);
                    if (!loop && ++rpt >= repeat) break;
                    if (loop && !AppSettings.LoopSentence) break;
                }
            }
        }

        /// <summary>
        /// The token source is disposed here and replaced, so a later speak can cancel it again.
        /// </summary>
        public void Cancel()
        {
            _cts.Cancel();
            _cts.Dispose();
            _cts = new CancellationTokenSource();
        }

        [RelayCommand]
        private async Task SpeakExAsync()
        {
            // Only the selected word's example is spoken; with no word detail or an empty example
            // nothing happens.
            var ex = WordDetail?.Example;
            if (string.IsNullOrEmpty(ex)) return;
            string ttsProvider = AppSettings.TtsProvider;
            string tvoice = Entity.TargetVoice != "" ? (ttsProvider.ToLower() == "google" ? VoiceHelper.MapToWavenet(Entity.TargetVoice) : Entity.TargetVoice) : _targetVoice;
            // Fixed speed 100, one repeat, no pause and a default token, so Cancel does not stop
            // this playback.
            await _ttsService.PlayTextAsync(this.Entity.LessonUid, AppSettings.TtsProvider,
                ex, tvoice, false
                , 100, 1, 0, true, ct: default);
        }

        public IAsyncRelayCommand SaveItemCommand { get; }
        private async Task SaveItemAsync(CancellationToken ct = default)
        {
            // Without edits since the last load or save, nothing is written.
            if (!IsModified) return;

            var id = Entity.LessonItemUid;
            var lessonUid = Entity.LessonUid;

            bool entityIsShared = Entity.OwnerId == null;
            bool sessionIsShared = Models.UserSession.Instance.OwnerId == null;

            var createdBy = Entity.CreatedBy;
            var editUserId = Models.UserSession.Instance.UserId;
            var langNative = AppSettings.LangNative;
            var newTarget = EffectiveTargetChunks;
            var newNative = EffectiveNative?.Trim();
            var newNChunks = EffectiveNativeChunks;
            // Overrides are used unless the editor created the item or both item and session have
            // no owner: the creator editing gives false, while another user editing an ownerless
            // item from a session with an owner gives true.
            var useOverrides = !(createdBy == editUserId) && !(entityIsShared && sessionIsShared);

            // Null values are sent as empty strings, and the native text is trimmed first.
            await _itemService.UpdateChunksAsync(useOverrides, editUserId, lessonUid, id, langNative,
                newTarget ?? "", newNative ?? "", newNChunks ?? "", ct);

            // The entity is updated to match, so chunk playback and later saves start from the
            // saved values.
            Entity.TargetChunks = newTarget ?? "";
            Entity.Native = newNative ?? "";
            Entity.NativeChunks = newNChunks ?? "";

            // チャンクVMを再構築
            Chunks.Clear();
            // Rows are rebuilt with the same index pairing as in LoadAsync.
            if (!string.IsNullOrEmpty(newTarget))
            {
                bool showSpeaker = (Entity.ItemType == LessonItemType.Sentence) && AppSettings.ByChunk;
                var natives = (newNChunks ?? "").Split('／');
                int i = 0;
                foreach (var tgt in newTarget.Split('／'))
                {
                    string native = i < natives.Length ? (natives[i] ?? "") : "";
                    Chunks.Add(new ChunkItemVM(_ttsService, lessonUid, tgt, _targetVoice, native, showSpeaker));
                    i++;
                }
            }
            // Cleared after the write, so a repeated save does nothing until another edit.
            IsModified = false;
        }

        /// <summary>
        /// TTSで生成した音声ファイルがあればパスを返し、
        /// なければ null を返します。
        /// </summary>
        public string? GetOrGenerateAudio()
        {
            var path = Entity.AudioPath;
            // The stored path is checked on disk, so a path whose file no longer exists yields
            // null; no audio is generated here.
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                return path;
            return null;
        }

        public void UpdateChunkSlashes(bool show)
        {
            // Queued on the UI thread because the rows' properties drive bound controls; the
            // change applies after this method returns.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                for (int i = 0; i < Chunks.Count; i++)
                {
                    Chunks[i].HasSplitter = show;
                }
            });
        }

        /// <summary>
        /// Same main-thread queuing as UpdateChunkSlashes, setting every row's playing flag.
        /// </summary>
        public void UpdateChunkIsPlaying(bool isPlaying) =>
            MainThread.BeginInvokeOnMainThread(() =>
                                               {
                                                   for (int i = 0; i < Chunks.Count; i++)
                                                   {
                                                       Chunks[i].IsPlaying = isPlaying;
                                                   }
                                               });

        partial void OnEffectiveTargetChunksChanged(string oldValue, string newValue)
        {
            if (oldValue == newValue) return;
            // Any target chunk change marks unsaved edits, which SaveItemAsync needs before it
            // writes.
            IsModified = true;
        }

        partial void OnEffectiveNativeChanged(string oldValue, string newValue)
        {
            if (oldValue == newValue) return;
            // A native text change counts as an edit only for Sentence items; for other types it
            // leaves the flag as it was.
            IsModified |= Entity.ItemType == LessonItemType.Sentence;
        }

        partial void OnEffectiveNativeChunksChanged(string oldValue, string newValue)
        {
            if (oldValue == newValue) return;
            // Native chunk changes count for every item type, unlike native text changes.
            IsModified = true;
        }

        partial void OnIsArchivedOverallChanged(bool value)
        {
            // Heart is computed from IsArchivedOverall, so its change notification is raised here
            // for bound views to refresh.
            OnPropertyChanged(nameof(Heart));
        }
    }
}

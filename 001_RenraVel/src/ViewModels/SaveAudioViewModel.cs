/*
 * Backs a page where the user names an audio recording and picks or creates a playlist to hold it.
 * A caller passes in a TaskCompletionSource through SetTaskCompletionSource. Save completes it
 * with the audio item and file name from the audio service, Cancel completes it with a default
 * tuple, and both then navigate one level back in Shell. Playlists load into FirstLevelFolders,
 * each wrapped in a PlaylistViewModel, and new playlists are inserted through the manager service
 * and then appended.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Domain.Entities;
using RenraVel.Services;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Command = Microsoft.Maui.Controls.Command;

namespace RenraVel.ViewModels
{
    public partial class SaveAudioViewModel : ObservableObject
    {
        private readonly AudioManagerService _audioManagerService;
        private readonly IAudioService _audioService;
        /// <summary>
        /// Call this before Save or Cancel runs; both use _tcs with ?., so if it was never set they
        /// still navigate back but no result is delivered.
        /// </summary>
        public void SetTaskCompletionSource(TaskCompletionSource<(AudioFileItem, string)> tcs)
        {
            _tcs = tcs;
        }
        public SaveAudioViewModel(AudioManagerService audioManagerService, IAudioService audioService)
        {
            _audioManagerService = audioManagerService;
            _audioService = audioService;

            // The load is started through ICommand.Execute without being awaited, so the
            // constructor returns before FirstLevelFolders is filled.
            LoadFoldersCommand = new AsyncRelayCommand(LoadFoldersAsync);
            SaveCommand = new Command(async () => await SaveAsync());
            CancelCommand = new Command(async () => await CancelAsync());

            // 初始化資料
            LoadFoldersCommand.Execute(null);

            _audioService = audioService;
        }

        #region 導覽 ------------------------------------------------------------

        public ICommand LoadFoldersCommand { get; }


        #endregion

        #region 播放清單 & 音檔 --------------------------------------------

        private async Task LoadFoldersAsync()
        {
            var firstLevelFolders = await _audioManagerService.LoadAllPlaylistsAsync();

            // Clearing first means a repeated load replaces the list instead of adding duplicates.
            FirstLevelFolders.Clear();

            foreach (var playlist in firstLevelFolders)
            {
                FirstLevelFolders.Add(new PlaylistViewModel(playlist));
            }
        }

        #endregion

        #region 儲存、取消 ---------------------------------------------------

        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }

        private async Task SaveAsync()
        {
            // Checks run in order: name, then playlist, then existing file. The first that fails
            // shows an alert and returns without completing _tcs, so the page stays open and the
            // caller keeps waiting.
            if (string.IsNullOrEmpty(AudioName))
            {
                await Shell.Current.DisplayAlertAsync("Alert", "請先輸入名稱", "OK");
                return;
            }

            if (SelectedFirstLevelFolder == null)
            {
                await Shell.Current.DisplayAlertAsync("Alert", "請先選擇一個清單", "OK");
                return;
            }

            // The service returns the item, its file name, and whether a file with that name
            // already exists for the chosen playlist.
            var (audioFileItem, fileName, fileExists) = _audioService.GetAudioFileItem(SelectedFirstLevelFolder.Playlist, AudioName);

            if (fileExists)
            {
                await Shell.Current.DisplayAlertAsync("注意", "檔案已存在, 請更改名稱", "OK");
                return;
            }

            // ⭐⭐⭐ 回傳 AudioFileItem
            _tcs?.TrySetResult((audioFileItem, fileName));

            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// default for this tuple is (null, null), which lets the caller tell a cancel from a save.
        /// TrySetResult leaves an earlier result in place.
        /// </summary>
        private async Task CancelAsync()
        {
            // 告訴 MediaViewModel: 使用者取消
            _tcs?.TrySetResult(default);

            await Shell.Current.GoToAsync("..");
        }

        private TaskCompletionSource<(AudioFileItem, string)>? _tcs;

        #endregion

        #region 新建清單 ----------------------------------------------------------

        [ObservableProperty]
        private string _newFolderName;

        public ObservableCollection<PlaylistViewModel> FirstLevelFolders { get; set; } = [];

        [ObservableProperty]
        private string _audioName = "";

        [ObservableProperty]
        private PlaylistViewModel _selectedFirstLevelFolder;

        // 當 selectedFirstLevelFolder 改變時，更新 FirstLevelFolders 的 IsSelected 狀態
        partial void OnSelectedFirstLevelFolderChanged(PlaylistViewModel value)
        {
            // Clears every flag and then marks only the new value, so a null selection leaves
            // nothing marked.
            if (FirstLevelFolders == null) return;

            foreach (var vm in FirstLevelFolders)
            {
                vm.IsSelected = false;
            }

            if (value != null)
            {
                value.IsSelected = true;
            }
        }

        [RelayCommand]
        private async Task CreateFolderAsync()
        {
            // Unlike the name check in SaveAsync, this also rejects names made only of spaces.
            if (string.IsNullOrWhiteSpace(NewFolderName))
            {
                await Shell.Current.DisplayAlertAsync("錯誤", "請先輸入播放清單名稱", "OK");
                return;
            }

            // 直接 new Playlist
            var firstLevel = new Playlist
            {
                Name = NewFolderName
            };

            // The insert is awaited before the view list is changed, so if it throws, no entry is
            // added. The new playlist is not selected automatically.
            await _audioManagerService.InsertPlaylistAsync(firstLevel);

            // 放進 collection（VM）

            FirstLevelFolders.Add(new PlaylistViewModel(firstLevel));
        }

        #endregion

    }
}

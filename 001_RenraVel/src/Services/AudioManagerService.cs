/*
 * Keeps audio entries and playlists in step with the MP3 files stored under an "AudioFiles" folder
 * in app data. Reads and some saves go through the repository. Inserts, deletes, renames and HTTP
 * downloads write to the EF Core context directly, handling the file on disk first and saving the
 * database row after it. FilePath values on entries are relative to the base folder, and
 * downloaded files sit in a subfolder named by the playlist Id. IsInsideBaseFolder is checked
 * before a new path is written, and results and errors of a download to Downloads are shown
 * through Shell alerts.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using RenraVel.Services.LocalRepositories;
using Zalrator.Domain.Entities;
using Zalrator.Data;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services
{
    public class AudioManagerService
    {
        private readonly IAudioRepository _repo;
        private readonly LocalDbContext _db;

        /// <summary>
        /// Root for every relative FilePath stored on an audio entry, resolved once from the app
        /// data directory.
        /// </summary>
        private readonly string _baseFolder;

        public AudioManagerService(IAudioRepository repo, LocalDbContext db )
        {
            _repo = repo;
            _db = db;
            _baseFolder = Path.Combine(FileSystem.AppDataDirectory, "AudioFiles");
        }

        /// <summary>
        /// Both this and LoadAllPlaylistsAsync return the repository's playlist query; this one
        /// awaits it, the other hands back the task unchanged.
        /// </summary>
        public async Task<List<Playlist>> GetPlaylistsAsync()
        {
            return await _repo.GetPlaylistsAsync();
        }

        public  Task<List<Playlist>> LoadAllPlaylistsAsync()
        {
            return _repo.GetPlaylistsAsync();
        }

        public Task AddAudioFileAsync(AudioFileItem file)
        {
            return _repo.SaveAudioFileAsync(file);
        }


        public async Task DeleteAudioFileAsync(AudioFileItem audio)
        {
            // A null entry is ignored. If deleting the file fails, a generic exception is thrown
            // and the row stays, since removal happens only after the file step; a file that is
            // already missing does not stop the row from being removed.
            if (audio == null) return;

            // 刪除檔案
            try
            {
                string path = Path.Combine(_baseFolder, audio.FilePath);
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception)
            {
               
                throw new Exception("無法刪除檔案");
            }

            // 從資料庫移除
            _db.AudioFiles.Remove(audio);
            await _db.SaveChangesAsync();
        }

        // -------------------------
        // 重新命名檔案與資料庫
        // -------------------------
        public async Task RenameAudioFileAsync(AudioFileItem audio, string newName)
        {
            // A null entry or a blank name makes this a no-op. The new file keeps the old file's
            // folder and always gets an .mp3 extension; for example FilePath "5/song.mp3" renamed
            // to "intro" becomes "5/intro.mp3".
            if (audio == null || string.IsNullOrWhiteSpace(newName)) return;

            // 取舊檔路徑
            string oldPath = Path.Combine(_baseFolder, audio.FilePath);
            string folder = Path.GetDirectoryName(oldPath);

            // 組新檔名
            string newFileName = newName + ".mp3";
            string newPath = Path.Combine(folder, newFileName);
            // Rejects names that climb out of the base folder: with folder ".../AudioFiles/5", the
            // name "../../x" resolves beside AudioFiles and throws before anything is moved.
            if (!IsInsideBaseFolder(newPath))
                throw new ArgumentException("無效的檔名", nameof(newName));

            // 重命名檔案
            if (File.Exists(oldPath))
            {
                // The file is moved only when it exists; the entry is renamed in the database
                // either way.
                File.Move(oldPath, newPath);
            }

            // 更新資料庫
            audio.Name = newName;
            // Rebuilt from the stored relative path, not from newPath, so FilePath stays relative
            // to the base folder.
            audio.FilePath = Path.Combine(Path.GetDirectoryName(audio.FilePath), newFileName);

            _db.AudioFiles.Update(audio);
            await _db.SaveChangesAsync();
        }


        public async Task InsertAudioFileItemAsync(AudioFileItem audioFileItem)
        {
            await _db.AudioFiles.AddAsync(audioFileItem);
            await _db.SaveChangesAsync();
        }

        public async Task<Playlist> CreateFirstAndSecondLevelPlaylistsAsync(string firstLevelName, string secondLevelName)
        {
            // 建立第一層歌單
            var firstLevel = new Playlist
            {
                Name = firstLevelName
            };

            // Saved before the child is built so that firstLevel.Id is populated and can serve as
            // the child's ParentId.
            _db.Playlists.Add(firstLevel);
            await _db.SaveChangesAsync();

            // 建立第二層歌單
            var secondLevel = new Playlist
            {
                Name = secondLevelName,
                ParentId = firstLevel.Id
            };

            _db.Playlists.Add(secondLevel);
            await _db.SaveChangesAsync();

            // 保險：載入父層的 SubPlaylists
            await _db.Entry(firstLevel).Collection(p => p.SubPlaylists).LoadAsync();

            // The parent is returned, with the new child reachable through SubPlaylists after the
            // explicit load.
            return firstLevel;
        }


        public async Task InsertPlaylistAsync(Playlist playlist)
        {
            _db.Playlists.Add(playlist);
            await _db.SaveChangesAsync();
        }

        public async Task RenamePlaylistAsync(Playlist playlist, string newName)
        {
            playlist.Name = newName;
            await _repo.SavePlaylistAsync(playlist);
        }

        /// <summary>
        /// Deletes the playlist and, first, its sub-playlists at every depth. The audio entries of
        /// each go with it (cascade); their files stay on disk.
        /// </summary>
        public async Task DeletePlaylistAsync(Playlist playlist)
        {
            // Children are loaded from the database and deleted depth-first before their parent;
            // the loop walks a copied list so removing a child does not disturb the enumeration.
            await _db.Entry(playlist).Collection(p => p.SubPlaylists).LoadAsync();
            foreach (var sub in playlist.SubPlaylists.ToList())
                await DeletePlaylistAsync(sub);

            await _repo.DeletePlaylistAsync(playlist);
        }

        public async Task DownloadAudioFileAsync(AudioFileItem audio)
        {
            // This local named Path hides System.IO.Path, which is why the method spells the class
            // out; it is declared outside the try so the catch can show the destination reached,
            // still empty if the failure came first.
            String Path = "";
            try
            {
                if (audio == null) return;

                // 原始檔案
                string sourcePath = System.IO.Path.Combine(_baseFolder, audio.FilePath);
                if (!File.Exists(sourcePath))
                {
                    await Shell.Current.DisplayAlertAsync("錯誤", "找不到音檔", "OK");
                    return;
                }

                // 產出檔名
                string fileName = audio.Name + ".mp3";

                 // The copy in Downloads is named after the entry's display name plus .mp3, not
                 // after its stored file name.
                 Path = await DownloadsSaver.SaveMp3ToDownloadsAsync(sourcePath, fileName);

                await Shell.Current.DisplayAlertAsync("完成", $"已下載：{Path}", "OK");
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlertAsync("Alert", $"無法下載：{Path}"+"\n"+ex.Message, "OK");
            }
        }


        public async Task<AudioFileItem> DownloadAudioFileHTTPAsync(Playlist playlist, string audioName, string url)
        {
            if (playlist == null || string.IsNullOrWhiteSpace(audioName) || string.IsNullOrWhiteSpace(url))
                return null;


            // 存到檔案系統
            string relativePath = Path.Combine(playlist.Id.ToString(), audioName + ".mp3");
            // Layout is "{playlist Id}/{audioName}.mp3"; playlist 7 with name "intro" gives
            // "7/intro.mp3" under the base folder.
            string fullPath = Path.Combine(_baseFolder, relativePath);
            // Names that would escape the base folder yield null, just as missing inputs do.
            if (!IsInsideBaseFolder(fullPath))
                return null;

            using HttpClient _httpClient = new HttpClient();

            // The whole body is read into memory before anything is written, so a failed request
            // throws before any file or row exists.
            byte[] data = await _httpClient.GetByteArrayAsync(url);

            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            // A file of the same name in that playlist folder is overwritten.
            await File.WriteAllBytesAsync(fullPath, data);

            // 寫進資料庫
            var audioFile = new AudioFileItem
            {
                Name = audioName,
                FilePath = relativePath,
                PlaylistId = playlist.Id,
                Duration = TimeSpan.Zero,
                CreatedAt = DateTime.UtcNow
            };

            // The row is added only after the file is on disk; Duration is stored as zero.
            _db.AudioFiles.Add(audioFile);
            await _db.SaveChangesAsync();

            return audioFile;
        }

        private bool IsInsideBaseFolder(string path)
        {
            // Both sides are made absolute and the base gets a trailing separator, so a sibling
            // such as "AudioFilesOld" does not pass the prefix test; the ordinal comparison is
            // case-sensitive.
            string baseFull = Path.GetFullPath(_baseFolder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar))
                baseFull += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.Ordinal);
        }


    }
}

/*
 * Records audio in segments and joins them into one WAV file with a rotating fixed name, then can
 * play the result. Each start begins a new recording; pause and stop end it and save its stream as
 * a segment file in the cache. On stop the segments are merged: the first segment's header is
 * kept, the audio of every segment is appended, and the RIFF and data size fields are rewritten to
 * match the file length. Segment files and file-backed sources are deleted after each merge
 * attempt. Playback holds the output file's stream open until StopPlayer releases it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Graphics;
using Plugin.Maui.Audio;
using RenraVel.Services.LocalRepositories;
using Zalrator.Data;


namespace RenraVel.Services
{
    public class AudioRecorderCustomService
    {

        private IAudioRecorder? _recorder;
        private readonly IAudioManager _audioManager = AudioManager.Current;

        private IAudioPlayer? _player;
        private Stream? _playerStream;
        /// <summary>
        /// Segment files in the cache, in recording order; the merge appends them in this order.
        /// </summary>
        private readonly List<string> _tempSegmentFiles = new();
        /// <summary>
        /// Files behind file-based recorder sources, kept only so they can be deleted once their
        /// copies have been merged.
        /// </summary>
        private readonly List<string> _tempFiles = new();

        private const int MaxSlots = 5;
        /// <summary>
        /// Starts at -1 so the first finished take lands in slot 0.
        /// </summary>
        private int _slotIndex = -1; // 0~4

        // 定義成員
        private static readonly string TempSegmentsDir =
            Path.Combine(FileSystem.CacheDirectory, "rec_segments");
        private static readonly string FinalOutputDir =
            Path.Combine(FileSystem.AppDataDirectory, "rec_output");

        private string? _lastOutputFilePath;

        /// <summary>
        /// False until a recorder has been created.
        /// </summary>
        public bool IsRecording => _recorder?.IsRecording ?? false;

        public bool IsPaused { get; private set; }

        public string? LastOutputFilePath => _lastOutputFilePath;

        public IReadOnlyList<string> TempSegmentFiles => _tempSegmentFiles.AsReadOnly();

        public AudioRecorderCustomService()
        {
            if (!Directory.Exists(TempSegmentsDir))
                Directory.CreateDirectory(TempSegmentsDir);

            if (!Directory.Exists(FinalOutputDir))
                Directory.CreateDirectory(FinalOutputDir);
        }

        public async Task StartRecordingAsync()
        {
            // A start while already recording is ignored rather than opening another segment.
            if (IsRecording) return;

            try
            {
                // One recorder is created on first use and reused for every later segment.
                _recorder ??= _audioManager.CreateRecorder();
                IsPaused = false;

                // 每次開始都記錄為新段（S3 會在 StopAsync 後存成 WAV）
                await _recorder.StartAsync();
            }
            catch (Exception)
            {
                // 保底：有些平台/Preview 會拋錯，這裡可依你專案 Log 機制自行處理
                throw;
            }
        }

        // A3：暫停 → 把目前段落停止並存成 WAV，保留旗標
        public async Task PauseRecordingAsync()
        {
            if (_recorder == null || !_recorder.IsRecording)
                return;

            // Pausing ends the current recording; resuming is another StartRecordingAsync call,
            // which records a new segment to be appended after this one.
            var source = await _recorder.StopAsync();
            IsPaused = true;

            if (source != null)
            {
                // A null source saves nothing, so no segment is added.
                var path = await SaveTempSegmentAsync(source);
                _tempSegmentFiles.Add(path);
            }
        }

        // 對應你的 Toolbar「停止」：若目前在錄音，先 Stop 成段落；串接成檔；回傳最終檔路徑
        public async Task<string?> StopRecordingAsync()
        {
            // 還在錄音中就先切段
            if (_recorder != null && _recorder.IsRecording)
            {
                var source = await _recorder.StopAsync();
                if (source != null)
                {
                    var path = await SaveTempSegmentAsync(source);
                    _tempSegmentFiles.Add(path);
                }
            }

            // Cleared even when nothing was recorded, so a later start begins unpaused.
            IsPaused = false;

            if (_tempSegmentFiles.Count == 0)
                return null; // 什麼都沒錄到

            
            // The slot advances before the merge is tried. Five names rotate: takes one to five
            // give Audio1.wav to Audio5.wav, and the sixth overwrites Audio1.wav.
            _slotIndex = (_slotIndex + 1) % MaxSlots;
            int logicalNumber = _slotIndex + 1;

            // 最終檔名固定
            var fileName = $"Audio{logicalNumber}.wav";
            var outputPath = Path.Combine(FinalOutputDir, fileName);



            // 串接片段
            // A merge that writes nothing returns null, as when nothing was recorded, so the
            // caller never gets the slot path of a file that was not written.
            if (!await MergeWavSegmentsAsync(_tempSegmentFiles, outputPath))
            {
                Deletes(_tempSegmentFiles);
                Deletes(_tempFiles);
                return null;
            }

            // Set only after a successful merge, so a failed take leaves the previous output as
            // the one to play.
            _lastOutputFilePath = outputPath;

            // 清理臨時段落（可視需求保留 1~2 個除錯）
            Deletes(_tempSegmentFiles);
            Deletes(_tempFiles);

            return _lastOutputFilePath;
        }

        /// <summary>
        /// Each delete failure is swallowed so one locked file does not stop the rest; the list is
        /// cleared regardless, so the next take starts with no leftovers.
        /// </summary>
        void Deletes( List<string> files)
        {
            foreach (var f in files)
            {
                try { if (File.Exists(f)) File.Delete(f); } catch { }
            }
            files.Clear();
        }

        public async Task<bool> PlayLastOutputAsync()
        {
            // Returns false when no take has been merged or its file is gone.
            if (_lastOutputFilePath == null || !File.Exists(_lastOutputFilePath))
                return false;

            // 先停掉舊播放並釋放
            StopPlayer();

            // 播放前詢問
            if (Helpers.AppSettings.AskForShareAfterRecord)
            {

                // The prompt comes before playback, and playback follows whichever button is
                // chosen.
                bool ask = await Shell.Current.DisplayAlertAsync("Alert", "是否要分享?","Yes" ,"No");

                if (ask)
                    await Helpers.FileShareHelper.ShareFileAsync(_lastOutputFilePath);
            }

            // Mismatches found here are only logged; playback goes ahead.
            ValidateMergedWav(_lastOutputFilePath);

            // 建新串流與 Player
            _playerStream = new FileStream(_lastOutputFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);


            // 1) 強制把游標歸零（很多人忘記這步）
            if (_playerStream.CanSeek) _playerStream.Position = 0;


            // The stream stays in a field because the player reads from it; StopPlayer disposes
            // both.
            _player = _audioManager.CreatePlayer(_playerStream);


            _player.Play();

            return true;
        }

        // 停止並釋放播放器
        public void StopPlayer()
        {
            // A failing Stop is ignored so the player and stream are still released.
            try { _player?.Stop(); } catch { /* ignore */ }
            _player?.Dispose();
            _player = null;
            _playerStream?.Dispose();
            _playerStream = null;
        }

        /// <summary>
        /// Checks a WAV file's layout and logs each mismatch instead of failing. The declared RIFF
        /// size must equal file length minus 8; a 150,044-byte file must declare 150,036. Chunks
        /// are walked as a 4-byte id plus 4-byte size, skipping a pad byte after odd sizes, until
        /// "data" is found.
        /// </summary>
        static void ValidateMergedWav(string path)
        {
            using var fs = File.OpenRead(path);
            using var br = new BinaryReader(fs);

            var riff = new string(br.ReadChars(4));
            if (riff != "RIFF")
                Helpers.LogHelper.Error("Not RIFF");

            int riffSize = br.ReadInt32();
            var wave = new string(br.ReadChars(4));
            if (wave != "WAVE")
                Helpers.LogHelper.Error("Not RIFF");

            long fileLen = fs.Length;
            if (riffSize + 8 != fileLen)
                Helpers.LogHelper.Error($"RIFF size mismatch: riffSize+8={riffSize + 8}, fileLen={fileLen}");

            // Scan chunks
            bool foundData = false;
            int dataSize = 0;

            // Stops once fewer than 8 bytes remain for another chunk header.
            while (fs.Position + 8 <= fs.Length)
            {
                string id = new string(br.ReadChars(4));
                int size = br.ReadInt32();
                if (size < 0 || fs.Position + size > fs.Length)
                    Helpers.LogHelper.Error($"Chunk '{id}' invalid size={size}");

                if (id == "data") { foundData = true; dataSize = size; break; }

                fs.Position += size;
                // odd-size chunks are padded by 1 byte in WAV
                if ((size & 1) == 1) fs.Position += 1;
            }
            if (!foundData)
                Helpers.LogHelper.Error("Not RIFF");

            // The position is just past the data size field here, so dataEnd is where the declared
            // audio bytes end.
            long dataEnd = fs.Position + dataSize;
            if (dataEnd > fs.Length)
                Helpers.LogHelper.Error($"Data overruns file: dataEnd={dataEnd}, fileLen={fs.Length}");
        }


        /// <summary>
        /// Same value as LastOutputFilePath; null until a merge has succeeded.
        /// </summary>
        public string GetFilePath()
        {
            return _lastOutputFilePath;
        }

        // B1：存一個臨時段落（來源可能是記憶體/檔案）
        private async Task<string> SaveTempSegmentAsync(IAudioSource source)
        {
            // The "N" format gives 32 hex digits without dashes, so each segment gets its own file
            // name.
            var id = $"segment_{Guid.NewGuid():N}.wav";
            var fullPath = Path.Combine(TempSegmentsDir, id);

            using var input = source.GetAudioStream();
            using var output = File.Create(fullPath);
            await input.CopyToAsync(output);
            await output.FlushAsync();

            // File-backed sources are noted only after their stream has been copied.
            AddToTempFiles(source);

            return fullPath;
        }

        // 記錄檔案型來源，等串接完成再清除
        private void AddToTempFiles(IAudioSource source)
        {
            if (source is FileAudioSource fileSource)
                _tempFiles.Add(fileSource.GetFilePath());
        }

        /// <summary>
        /// Offsets of a WAV file's data chunk. For a plain 44-byte header (12 bytes of RIFF/WAVE,
        /// then a 24-byte fmt chunk), DataChunkOffset is 36 and DataStart is 44.
        /// </summary>
        private sealed class WavHeaderInfo
        {
            public int DataChunkOffset { get; set; } // 'data' chunk 的起始偏移（'data' 四字母開始處）
            public int DataStart { get; set; }  // 音訊 data 真正開始偏移（跳過 ID+size）
            public int DataSize { get; set; }  // data chunk 原始長度（理論上等於實際資料長度）
        }

        // 嚴格解析：遍歷 RIFF chunks，找到 "data"
        private WavHeaderInfo? ParseWavHeaderStrict(string path)
        {
            // Returns null when the RIFF or WAVE tag is missing or no data chunk is found. A chunk
            // whose size runs past the end is logged but not rejected, so the returned DataSize
            // can exceed what the file holds; the merge clamps it.
            using var fs = File.OpenRead(path);
            using var br = new BinaryReader(fs);

            // RIFF header
            var riff = new string(br.ReadChars(4)); // "RIFF"
            if (riff != "RIFF")
            {
                Helpers.LogHelper.Error("Not RIFF");
                return null;
            }

            int riffSize = br.ReadInt32(); // 整檔大小 - 8
            var wave = new string(br.ReadChars(4)); // "WAVE"

            if (wave != "WAVE")
            {
                Helpers.LogHelper.Error("Not WAVE");
                return null;
            }

            // Iterate subchunks: [ID(4)][size(4)][data...]
            while (fs.Position + 8 <= fs.Length)
            {
                long chunkStartPos = fs.Position;
                string id = new string(br.ReadChars(4));
                int size = br.ReadInt32();

                if (size < 0 || fs.Position + size > fs.Length)
                {
                    Helpers.LogHelper.Error($"Chunk '{id}' invalid size={size}");
                }

                if (id == "data")
                {
                    // data 區段：dataStart 為「size 欄位之後」的位置
                    int dataStart = (int)fs.Position;
                    int dataChunkOffset = (int)chunkStartPos; // 指向 'data' 這 4 個字元
                    return new WavHeaderInfo
                    {
                        DataChunkOffset = dataChunkOffset,
                        DataStart = dataStart,
                        DataSize = size // 理論上應等於實際 data 長度
                    };
                }

                // 跳過本 chunk 內容（注意：要和所有段落對齊 2-byte）
                fs.Position += size;

                // WAV chunk 有「對齊規則」：如果 size 是奇數，需要再跳 1 byte 做 padding
                if ((size & 1) == 1)
                    fs.Position += 1;
            }

            Helpers.LogHelper.Error("No 'data' chunk");
            return null;
        }

        private async Task<bool> MergeWavSegmentsAsync(List<string> segmentPaths, string outputPath)
        {
            // An empty list is a caller error; StopRecordingAsync returns before calling with
            // none.
            if (segmentPaths == null || segmentPaths.Count == 0)
                throw new ArgumentException("沒有可合併的片段", nameof(segmentPaths));

            // 1) 單一段：直接複製
            if (segmentPaths.Count == 1)
            {
                // A single segment is copied whole and then has its size fields rewritten from its
                // actual length.
                File.Copy(segmentPaths[0], outputPath, overwrite: true);
                SanitizeWavHeaderInPlace(outputPath);
                return true;
            }

            // 2) 先解析第一段以取得 data offset/size（通常 44 bytes header）
            var firstHeader = ParseWavHeaderStrict(segmentPaths[0]);
            // If the first segment cannot be parsed, no output is written and false is returned.
            if (firstHeader == null) return false; // ParseWavHeaderStrict 內已記錄錯誤

            // The output folder is created if it is missing.
            var dir = Path.GetDirectoryName(outputPath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            // File.Create truncates any earlier take in this slot.
            using var outStream = File.Create(outputPath);

            // buffer for copying
            var buffer = new byte[81920];
            long dataBytesWritten = 0;

            // --- 寫第一段：header + 它的 data（夾緊到實際檔長，避免寫出天數拉滿的片段）---
            {
                // 先把 header 拷過去
                using var fs = File.OpenRead(segmentPaths[0]);
                fs.Position = 0;
                // Everything before the first segment's audio, including its fmt chunk, becomes
                // the output header; later segments' headers are dropped and their formats are not
                // compared.
                await CopyExactlyAsync(fs, outStream, firstHeader.DataStart, buffer);

                long physicalAfterHeader = fs.Length - firstHeader.DataStart;
                // Clamps to the bytes actually present: with DataStart 44, a 100,044-byte file and
                // a declared DataSize of 200,000, only 100,000 bytes are copied, so
                // CopyExactlyAsync does not reach end of file.
                long want = Math.Min(firstHeader.DataSize, physicalAfterHeader);

                // 再把實際 data 拷過去（注意：只讀實體長度，cap 掉 DataSize 比較大的情況）
                fs.Position = firstHeader.DataStart;
                await CopyExactlyAsync(fs, outStream, want, buffer);
                dataBytesWritten += want;
            }

            // --- 後續段：只取每段「自己的」data（同樣夾緊到該檔實體長度）---
            for (int i = 1; i < segmentPaths.Count; i++)
            {
                var path = segmentPaths[i];
                // Later segments contribute only their audio bytes, read from their own DataStart.
                var hdr = ParseWavHeaderStrict(path);

                using var fs = File.OpenRead(path);
                long physicalAfterHeader = fs.Length - hdr.DataStart;
                long want = Math.Min(hdr.DataSize, physicalAfterHeader);

                fs.Position = hdr.DataStart;
                await CopyExactlyAsync(fs, outStream, want, buffer);
                dataBytesWritten += want;
            }

            // Flushed so outStream.Length counts every written byte before the sizes are derived
            // from it.
            await outStream.FlushAsync();

            // --- 重新寫入 RIFF 與 data chunk 的 size ---
            // RIFF size = 整檔長度 - 8
            long totalLen = outStream.Length;
            // A 44-byte header plus 100,000 and 50,000 data bytes gives 150,044 bytes, so RIFF
            // size 150,036 and data size 150,000. The checked casts throw OverflowException
            // instead of writing a wrapped size once the file outgrows int range.
            WriteInt32LittleEndian(outStream, 4, checked((int)(totalLen - 8)));

            // data chunk size = 實際 data 區塊總長 = totalLen - DataStart
            WriteInt32LittleEndian(outStream, firstHeader.DataChunkOffset + 4, checked((int)(totalLen - firstHeader.DataStart)));
            return true;
        }

        /// <summary>
        /// Copies exactly the requested count however the reads split; input that ends early throws
        /// EndOfStreamException rather than yielding a short copy.
        /// </summary>
        private static async Task CopyExactlyAsync(Stream input, Stream output, long bytes, byte[] buffer)
        {
            long remaining = bytes;
            while (remaining > 0)
            {
                int toRead = (int)Math.Min(buffer.Length, remaining);
                int read = await input.ReadAsync(buffer, 0, toRead);
                if (read <= 0) throw new EndOfStreamException("Unexpected EOF while copying");
                await output.WriteAsync(buffer, 0, read);
                remaining -= read;
            }
        }

        // 保險：把現成輸出檔的 header size 校正（覆蓋模式用得到）
        private void SanitizeWavHeaderInPlace(string path)
        {
            // The file is left untouched when its header cannot be parsed.
            var hdr = ParseWavHeaderStrict(path);
            if (hdr == null) return;

            using var fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
            // The data size becomes everything from DataStart to end of file, so any bytes after
            // the audio are counted as data.
            long totalLen = fs.Length;

            // RIFF size = 整檔 - 8
            WriteInt32LittleEndian(fs, 4, checked((int)(totalLen - 8)));
            // data chunk size：至檔尾的子區塊長度（允許尾端多餘/少量）
            WriteInt32LittleEndian(fs, hdr.DataChunkOffset + 4, checked((int)(totalLen - hdr.DataStart)));
        }

        // 漂亮地把 4-byte little-endian 寫在指定位置
        private void WriteInt32LittleEndian(Stream stream, long position, int value)
        {
            // BitConverter uses host byte order, so the bytes are reversed on big-endian hosts to
            // keep the WAV fields little-endian.
            var bytes = BitConverter.GetBytes(value); // little-endian on Windows/Android
            // 雖然多數平台習慣是 little-endian，但保險起見仍以 BitConverter 方式寫入
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);

            // The stream's position is restored afterwards, so a size patch does not move the
            // caller's read or write point.
            var old = stream.Position;
            stream.Seek(position, SeekOrigin.Begin);
            stream.Write(bytes, 0, bytes.Length);
            stream.Seek(old, SeekOrigin.Begin);
        }
    }
}

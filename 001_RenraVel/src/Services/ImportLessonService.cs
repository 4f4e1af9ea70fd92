/*
 * Lets the user pick a text or CSV file, reads every line into memory as UTF-8 and treats the
 * first line as a header. It then creates one new lesson and builds one lesson item for each
 * remaining line, saving the items in a single batch. Nothing is created if the pick is cancelled
 * or the file has fewer than two lines.
 */
using ClosedXML.Excel;
using Zalrator.Domain.Interfaces;
using RenraVel.Helpers;
using RenraVel.Services.LocalServices;
using RenraVel.Services.Sync;

namespace RenraVel.Services
{
    /// <summary>
    /// Imports one lesson from a tab-separated text file or a comma-separated CSV file picked by the user. The lesson is saved
    /// before any of its lines, so it still exists with no lines if the lines fail to save.
    /// </summary>
    public class ImportLessonService
    {
        private readonly ILessonLocalService _lessonService;
        private readonly ILessonItemLocalService _itemService;
        public ImportLessonService(ILessonLocalService lessonService, ILessonItemLocalService itemService)
        {
            _lessonService = lessonService;
            _itemService = itemService;
        }


        private string GetCellValue(IXLRow row, Dictionary<string, int> columnMap, string key)
        {
            if (!columnMap.ContainsKey(key)) return "";
            return row.Cell(columnMap[key]).GetValue<string>();
        }

        public async Task ImportFileAsync(CancellationToken ct = default)
        {
            var pick = await FilePicker.Default.PickAsync(new PickOptions
            {
                PickerTitle = "選取文字檔或 CSV 檔",
                FileTypes = FileTypeConstants.TextOrCsv
            });

            if (pick is null)
                return;

            using var stream = await pick.OpenReadAsync();
            using var reader = new StreamReader(stream, System.Text.Encoding.UTF8);
            var lines = new List<string>();
            while (!reader.EndOfStream)
            {
                lines.Add(await reader.ReadLineAsync());
            }

            // A file that is empty or holds only a header returns here, before the lesson is
            // saved, so no empty lesson is created.
            if (lines.Count < 2)
                return;

            // A .csv file is split on commas unless its header line holds tabs; any other file on tabs.
            char separator = pick.FileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) && !lines[0].Contains('\t') ? ',' : '\t';
            // Example: "words.csv" whose header is "Target,Native,NO" splits on ','; "words.txt"
            // splits on '\t' whatever it holds.
            var headers = lines[0].Split(separator);
            // The header names must match "NO" and "Speaker" exactly, including case and any
            // surrounding spaces. A missing header leaves its index at -1 and its flag false.
            bool hasNo = headers.Contains("NO");
            bool hasSpeaker = headers.Contains("Speaker");
            int noIndex = Array.IndexOf(headers, "NO");
            int speakerIndex = Array.IndexOf(headers, "Speaker");
            // 建立課程
            string lessonUid = Guid.NewGuid().ToString();
            var lesson = new Zalrator.Domain.Entities.Lesson
            {
                LessonUid = lessonUid,
                LessonTitle = "課程一",
                LessonNo = 0,
                Memo = $"Imported on {DateTime.UtcNow}",
                LangTarget = "Target",
                LangNative = "Native"
            };
            // The lesson row is written before any item is built, and every item carries the same
            // lessonUid.
            await _lessonService.AddAsync(lesson, ct);

            // 建立課程明細
            var items = new List<Zalrator.Domain.Entities.LessonItem>();
            for (int i = 1; i < lines.Count; i++)
            {
                var row = lines[i].Split(separator);
                var item = new Zalrator.Domain.Entities.LessonItem
                {
                    LessonItemUid = Guid.NewGuid().ToString(),
                    LessonUid = lessonUid,
                    OrderNo = (hasNo && noIndex < row.Length && int.TryParse(row[noIndex], out var orderNo)) ? orderNo : i,
                    Speaker = (hasSpeaker && speakerIndex < row.Length) ? row[speakerIndex] : "",
                    TargetChunks = row.Length > 0 ? row[0] : "",
                    Native = row.Length > 1 ? row[1] : "",
                };
                items.Add(item);
            }
            // All items are handed over in one call after the loop, so no item is written until
            // every line has been split.
            await _itemService.AddItemsAsync(items, default);
        }
    }
}

/*
 * Imports vocabulary from a user-picked .xlsx workbook into the word store. Row 1 of the first
 * worksheet is read as a header that maps column names to column numbers. Each later row with a
 * non-blank Lemma becomes a Word, with a fresh LexemeId and a WordId built from its fields. A
 * WordLexeme is upserted for every collected word first, and only then is the whole list passed to
 * AddWordsAsync. StatusMessage reports either the imported count and lemmas or the message of any
 * exception thrown along the way.
 */
using ClosedXML.Excel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services;
using Zalrator.Application.Helpers;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using System;
using System.Threading.Tasks;

namespace RenraVel.ViewModels
{
    public partial class ImportWordViewModel : ObservableObject
    {
        private readonly IWordService _wordService;
        private readonly IFilePickerService _filePickerService;
        private readonly IWordLexemeRepository _lexemeRepo;

        [ObservableProperty]
        private string statusMessage;

        public ImportWordViewModel(IWordService wordService, IFilePickerService filePickerService, IWordLexemeRepository lexemeRepo)
        {
            _wordService = wordService;
            _filePickerService = filePickerService;
            _lexemeRepo = lexemeRepo;
            StatusMessage = "Ready to import words.";
        }

        [RelayCommand]
        private async Task ImportExcelAsync()
        {
            try
            {
                // 1️⃣ 選擇 Excel 或 CSV 檔案
                var file = await _filePickerService.PickFileAsync(".xlsx");    // or ".csv"
                // A null result means no file was chosen, so the method returns and StatusMessage
                // keeps its earlier text.
                if (file == null) return;

                // 2️⃣ 讀取第一個工作表：第一列是欄名（Word 的欄位名），之後每列一個字，沒有 Lemma 的列略過
                using var book = new XLWorkbook(file);
                var sheet = book.Worksheet(1);
                // Header text is trimmed and compared case-insensitively, so a column headed "
                // lemma " still matches nameof(Word.Lemma). Two headers that differ only in case
                // make ToDictionary throw, and the catch block reports that as an error.
                var columnMap = sheet.Row(1).CellsUsed()
                    .ToDictionary(c => c.GetString().Trim(), c => c.Address.ColumnNumber, StringComparer.OrdinalIgnoreCase);

                var userId = UserSession.Instance.UserId;
                var words = new List<Word>();
                // Skip(1) leaves out the header row that columnMap was built from.
                foreach (var row in sheet.RowsUsed().Skip(1))
                {
                    var lemma = GetCellValue(row, columnMap, nameof(Word.Lemma)).Trim();
                    // Rows whose Lemma cell is blank, or whose sheet has no Lemma column at all,
                    // are dropped. Other fields are taken untrimmed and default to "" when their
                    // column is absent.
                    if (lemma == "") continue;
                    var word = new Word
                    {
                        LexemeId = Guid.NewGuid().ToString(),
                        LangTarget = AppSettings.LangTarget,
                        LangNative = AppSettings.LangNative,
                        Lemma = lemma,
                        Level = GetCellValue(row, columnMap, nameof(Word.Level)),
                        PartOfSpeech = GetCellValue(row, columnMap, nameof(Word.PartOfSpeech)),
                        NativeMeaning = GetCellValue(row, columnMap, nameof(Word.NativeMeaning)),
                        Definition = GetCellValue(row, columnMap, nameof(Word.Definition)),
                        Example = GetCellValue(row, columnMap, nameof(Word.Example)),
                        ExampleTranslated = GetCellValue(row, columnMap, nameof(Word.ExampleTranslated)),
                        IPA = GetCellValue(row, columnMap, nameof(Word.IPA)),
                        Source = SenseSourceType.Manual,
                        Provider = "Excel",
                        CreatedBy = userId,
                        UpdatedBy = userId,
                    };
                    // WordId is derived from provider, languages, part of speech, lemma and
                    // meaning, with "" as the final argument. LexemeId is a new Guid for every
                    // row, so two rows with the same lemma still get separate lexemes.
                    word.WordId = SenseKeyBuilder.Build(word.Provider, word.LangTarget, word.LangNative, word.PartOfSpeech, lemma, word.NativeMeaning, "");
                    words.Add(word);
                }

                // 3️⃣ 存入字庫：每個字先有它的 lexeme
                foreach (var word in words)
                    await _lexemeRepo.UpsertAsync(new WordLexeme { LexemeId = word.LexemeId, LangTarget = word.LangTarget, Lemma = word.Lemma, CreatedBy = userId, UpdatedBy = userId }, default);
                // Every lexeme has been upserted before this call, so each Word's LexemeId already
                // exists when the words are added.
                await _wordService.AddWordsAsync(words);
                // For two rows with lemmas "apple" and "run" this gives "Imported 2 words: apple,
                // run".
                StatusMessage = $"Imported {words.Count} words: {string.Join(", ", words.Select(w => w.Lemma))}";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error: {ex.Message}";
            }
        }

        /// <summary>
        /// Returns "" when the sheet has no such header. Otherwise it reads the cell in that column
        /// of the given row as a string.
        /// </summary>
        private static string GetCellValue(IXLRow row, Dictionary<string, int> columnMap, string key)
        {
            if (!columnMap.ContainsKey(key)) return "";
            return row.Cell(columnMap[key]).GetValue<string>();
        }
    }
}

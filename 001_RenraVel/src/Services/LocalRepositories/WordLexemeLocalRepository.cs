/*
 * Keeps local WordLexeme rows in step with incoming copies, keyed by LexemeId, through EF Core
 * contexts made by the injected factory. Each method opens its own context, so no tracked entities
 * are shared between calls. UpsertAsync handles one row inside a transaction and lowercases the
 * language and lemma. When a different LexemeId already holds the same language and lemma, it
 * moves that row's words to the incoming id and then deletes the old row. UpsertRangeAsync
 * deduplicates a batch and sends each row through UpsertAsync, while
 * UpsertRangeAsyncForNotConflict overwrites or adds a whole batch with a single save.
 */
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;
using Zalrator.Application.Helpers;
using RenraVel.Helpers;

namespace RenraVel.Services.LocalRepositories;

public sealed class WordLexemeLocalRepository : IWordLexemeRepository
{
	
	private readonly IDbContextFactory<LocalDbContext> _factory;

	public WordLexemeLocalRepository(IDbContextFactory<LocalDbContext> factory)
	{
		_factory = factory;
	}

	public async Task UpsertAsync(WordLexeme incoming, CancellationToken ct)
	{
		await using var db = await _factory.CreateDbContextAsync(ct);

		if (incoming is null)
			throw new ArgumentNullException(nameof(incoming));

		// Trims and lowercases both values, so " EN " and " Apple" become "en" and "apple". They
		// are written back onto incoming so any row inserted below carries the normalized values.
		string lang = incoming.LangTarget.Trim().ToLowerInvariant();
		string lemma = incoming.Lemma.Trim().ToLowerInvariant();

		// ✅ 強制落地正規化（避免 trigger 永遠判定「正規化前後不一致」）
		incoming.LangTarget = lang;
		incoming.Lemma = lemma;

		// The conflict branch saves four times, and the transaction lets those saves commit
		// together. If anything throws before CommitAsync, disposing tx without a commit discards
		// them.
		await using var tx = await db.Database.BeginTransactionAsync(ct);

		// 1) ✅先用「穩定主鍵 LexemeId」找（同一個 lexemeId 全 clients 共用）
		var existing = await db.WordLexemes.FirstOrDefaultAsync(
			x => x.LexemeId == incoming.LexemeId,
			ct);

		// Updates the row in place and leaves CreatedAt untouched.
		if (existing is not null)
		{
			// 2) 已存在 → 直接覆蓋（lexemeId 不動）
			existing.LangTarget = lang;
			existing.Lemma = lemma;
			existing.IsToDelete = incoming.IsToDelete;
			existing.UpdatedAt = DateTime.UtcNow;

			await db.SaveChangesAsync(ct);
			await tx.CommitAsync(ct);
			return;
		}

		// 3) ✅不存在 → 檢查 (lang, lemma) 是否被同 lemma 但是不同ID 佔用
		var conflict = await db.WordLexemes.FirstOrDefaultAsync(
			x => x.LangTarget == lang && x.Lemma == lemma,
			ct);

		if (conflict is not null)
		{
			LogHelper.Warn($"WordLexeme.UpsertAsync FK Conflict:{lang}/{lemma}");

			// The old row is renamed and saved before the insert so the pair is free when the new
			// row is saved. For example, lemma "apple" held by id "L1" becomes "apple__old__L1".
			var oldLexemeId = conflict.LexemeId;
			var newLexemeId = incoming.LexemeId;

			// 先讓出 (lang, lemma)
			conflict.Lemma = lemma + "__old__" + oldLexemeId;
			conflict.UpdatedAt = DateTime.UtcNow;
			await db.SaveChangesAsync(ct);

			// 插入新資料
			var createdAt = DateTime.UtcNow;
			incoming.CreatedAt = createdAt;
			incoming.UpdatedAt = createdAt;
			incoming.IsToDelete = false;
			db.WordLexemes.Add(incoming);
			await db.SaveChangesAsync(ct);

			// 把舊 lexemeId 的單字搬到新 lexemeId
			var words = await db.Words.Where(w => w.LexemeId == oldLexemeId).ToListAsync(ct);
			// Words are repointed only after the new lexeme row has been saved and before the old
			// one is removed. This way no saved Word points at a lexeme that has not yet been
			// written.
			foreach (var w in words)
			{
				w.LexemeId = newLexemeId;
			}
			await db.SaveChangesAsync(ct);

			db.WordLexemes.Remove(conflict);
			await db.SaveChangesAsync(ct);

			await tx.CommitAsync(ct);
			return;
		}

		// 4) 插入新資料
		var now = DateTime.UtcNow;
		incoming.CreatedAt = now;
		incoming.UpdatedAt = now;
		incoming.IsToDelete = false;

		db.WordLexemes.Add(incoming);
		await db.SaveChangesAsync(ct);

		await tx.CommitAsync(ct);
	}

	/// <summary>
	/// Unlike UpsertAsync, there is no transaction and no check for another id holding the same
	/// language and lemma. The lemma goes through LexemeHelper.NormalizeSurface rather than plain
	/// lowercasing, and UpdatedBy is copied onto an existing row.
	/// </summary>
	public async Task UpsertAsyncForFormal(WordLexeme incoming, CancellationToken ct)
	{
		// *** 只有不存在於本機才需要插入 ****

		await using var db = await _factory.CreateDbContextAsync(ct);

		// ✅ 語言、語彙單元的正規化以本機為主
		string lang = incoming.LangTarget.Trim().ToLowerInvariant();
		string lemma = LexemeHelper.NormalizeSurface(incoming.Lemma);

		// 1) ✅先用「穩定主鍵 LexemeId」找（同一個 lexemeId 全 clients 共用）
		var existing = await db.WordLexemes.FirstOrDefaultAsync(
			x => x.LexemeId == incoming.LexemeId,
			ct);

		if (existing is not null)
		{
			existing.LangTarget = lang;
			existing.Lemma = lemma;
			existing.IsToDelete = incoming.IsToDelete;
			existing.UpdatedBy = incoming.UpdatedBy;
			existing.UpdatedAt = DateTime.UtcNow;
			await db.SaveChangesAsync(ct);
			return;
		}


		// 3) ✅不存在 → 插入
		incoming.LangTarget = lang;
		incoming.Lemma = lemma;
		incoming.CreatedAt = DateTime.UtcNow;
		incoming.UpdatedAt = DateTime.UtcNow;
		incoming.IsToDelete = false;

		db.WordLexemes.Add(incoming);
		await db.SaveChangesAsync(ct);
		

	}
	
	/// <summary>
	/// Always throws, so local callers must obtain lexeme ids from elsewhere.
	/// </summary>
	public async Task<string> GetOrCreateAsync(string userId, string langTarget, string lemma, CancellationToken ct)
	{
		// return的是lexemeId	
		// 本地端用途：自動生成鍵值
		// 請使用 IdGenerationService

		throw new Exception("Local 不要呼叫WordLexeme 的 GetOrCreateAsync");
	}


	public async Task UpsertRangeAsync(IEnumerable<WordLexeme> items, CancellationToken ct = default)
	{
		// ✅ 這裡是「每本機自己的回應」，呼叫這個方法代表只有自己的回應成功，所以用條件分散寫入
		// ✅ 這個回傳可能會為「原生詞彙單元」建立全新資料，以及修改「原生」進入「正式」資料，分別稱為「副本資料」以及「正式資料」
		// ✅ 這裡的ID不屬於「原生」而是「副本」，修改不影響原生
		// ✅ 這裡CreateAt應該一律不修改，除非真的有不存在才會新增

		if (items is null) return;

		var rows = items
			.Where(x => x is not null)
			.Where(x => !string.IsNullOrWhiteSpace(x.LexemeId))
		.ToList();

		if (rows.Count == 0) return;

		// ✅ 先在記憶體去重（同一批次若 LexemeId 重複，保留最後一筆；你也可以改保留最先一筆）
		var dict = new Dictionary<string, WordLexeme>(StringComparer.Ordinal);
		// Ids are trimmed and compared ordinally, so a later entry replaces an earlier one with
		// the same id. " A" and "A" collapse to the second entry, but "a" and "A" stay separate.
		foreach (var x in rows)
		{
			var id = (x.LexemeId ?? "").Trim();
			if (id.Length == 0) continue;

			x.LexemeId = id;
			dict[id] = x;
		}

		if (dict.Count == 0) return;

		var rowsArray = dict.Values.ToList();

		foreach (var x in rowsArray)
		{
			// ✅ 允許呼叫端中止，也更利於 debug
			ct.ThrowIfCancellationRequested();

			// These values are captured before the call only for the log message, because
			// UpsertAsync rewrites the fields on x.
			var lang = (x.LangTarget ?? "").Trim();
			var lemma = (x.Lemma ?? "").Trim();
			var lexemeId = x.LexemeId;

		// Each row runs in its own context and transaction, so rows that succeeded stay committed
		// when a later one fails. A cancellation thrown inside UpsertAsync is caught and logged
		// here. A cancellation detected by the check above, between rows, still propagates to the
		// caller.
		try
		{
				// ✅ 逐字 Upsert：用你現成且已處理 FK/重正規化的版本
				await UpsertAsync(x, ct);
			}
			catch (Exception ex)
		{
				// ✅ 補上足夠細的診斷訊息
				LogHelper.Warn(
					$"WordLexeme.UpsertRangeAsyncForConflict FAILED:{lang}/{lemma} lexemeId={lexemeId} ex={ex.GetType().Name} msg={ex.Message}");
				}
			}
		}


	public async Task UpsertRangeAsyncForNotConflict(IEnumerable<WordLexeme> items, CancellationToken ct = default)
	{
		// ✅ 這是「取得伺服端回應」，需要知道是「原生」還是「副本」建立，所以用「MainLexemeId」判斷
		if (items is null) return;

		// A single context handles the whole batch, with one SaveChangesAsync at the end and no
		// explicit transaction.
		await using var db = await _factory.CreateDbContextAsync(ct);

		var rows = items
			.Where(x => x is not null)
			.Where(x => !string.IsNullOrWhiteSpace(x.LexemeId))
			.ToList();

		if (rows.Count == 0) return;

		// ✅ 先在記憶體去重（同一批次若 LexemeId 重複，保留最後一筆；你也可以改保留最先一筆）
		var dict = new Dictionary<string, WordLexeme>(StringComparer.Ordinal);
		foreach (var x in rows)
		{
			var id = (x.LexemeId ?? "").Trim();
			if (id.Length == 0) continue;

			x.LexemeId = id;
			dict[id] = x;
		}

		if (dict.Count == 0) return;

		rows = dict.Values.ToList();

		// ✅ ids 也用 Trim 後的結果來查
		var ids = rows.Select(x => x.LexemeId.Trim()).Distinct().ToList();

		var existing = await db.WordLexemes.Where(x => ids.Contains(x.LexemeId)).ToListAsync(ct);
		var existingById = existing.ToDictionary(x => x.LexemeId, x => x);

		var now = DateTime.UtcNow;

		foreach (var x in rows)
		{
			// 統一 Key 用的值
			x.LexemeId = x.LexemeId.Trim();

			// Values are copied as received, with no trimming or lowercasing. CreatedAt on
			// existing rows is left unchanged.
			if (existingById.TryGetValue(x.LexemeId, out var e))
			{
				// 伺服器是最高位階事實：直接覆蓋
				e.LangTarget = x.LangTarget;
				e.Lemma = x.Lemma;
				e.IsToDelete = x.IsToDelete;
				e.SyncedAt = x.SyncedAt;
				e.UpdatedAt = now;
				e.UpdatedBy = x.UpdatedBy;
			}
			else
			{
				// New rows are added exactly as received, so their CreatedAt and UpdatedAt are not
				// set here.
				db.WordLexemes.Add(x);
			}
		}

		await db.SaveChangesAsync(ct);

	}


	/// <summary>
	/// Always returns an empty list, whatever userId and since are.
	/// </summary>
	public async Task<List<WordLexeme>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default)
	{
		return await Task.FromResult(new List<WordLexeme>());
	}

}

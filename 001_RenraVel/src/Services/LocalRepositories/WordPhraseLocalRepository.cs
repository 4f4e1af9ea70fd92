/*
 * Stores and queries WordPhrase rows in the local SQLite context through EF Core. Each add saves
 * right away, so no separate save call is needed. Queries filter on language, word id, phrase id
 * or text.
 */
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories;

public class WordPhraseLocalRepository : IWordPhraseRepository
{
    private readonly LocalDbContext _context; // SQLite local

    public WordPhraseLocalRepository(LocalDbContext context)
    {
        _context = context;
    }


    public async Task AddAsync(WordPhrase phrase)
    {
        await _context.Phrases.AddAsync(phrase);
        await _context.SaveChangesAsync();
    }

    public async Task AddPhrasesAsync(IEnumerable<WordPhrase> phrases)
    {
        // Adds all phrases and writes them in one SaveChangesAsync call.
        _context.Phrases.AddRange(phrases);
        await _context.SaveChangesAsync();
    }

    public async Task<WordPhrase?> GetByIdAsync(string phraseId)
    {
        // FindAsync checks entities the context already tracks before querying, and returns null
        // when no row has that id.
        return await _context.Phrases.FindAsync(phraseId);
    }

	public async Task<WordPhrase?> GetByPhraseTextAsync(string phraseText)
	{
		// A row must pass both the lower-cased substring filter and exact equality on PhraseText,
		// so the exact match decides what is returned.
		return await _context.Phrases
			.Where(w => w.PhraseText.ToLower().Contains(phraseText.ToLower()))
			.FirstOrDefaultAsync(w => w.PhraseText == phraseText); 
	}

	public async Task<IEnumerable<WordPhrase>> GetListByWordIdAsync(string wordId)
	{
		return await _context.Phrases
							 .Where(p => p.WordId == wordId)
							 .ToListAsync();
	}

	public async Task<IEnumerable<WordPhrase>> GetListByPhraseTextAsync(
		string language,
		string phraseText)
	{
		return await _context.Phrases
			.Where(p => p.Language == language &&
						p.PhraseText == phraseText)
			.ToListAsync();
	}

	public async Task<List<WordPhrase>> GetListByIdsAsync(
		IEnumerable<string> phraseIds,
		CancellationToken ct = default)
	{
		// Entities are not tracked, so changes made to them are not written by a later
		// SaveChangesAsync; an empty id list yields an empty list.
		return await _context.Phrases
			.AsNoTracking()
			.Where(p => phraseIds.Contains(p.PhraseId))
			.ToListAsync(ct);
	}

	public async Task<List<WordPhrase>> GetListAsync(
		string langTarget,
		CancellationToken ct = default)
	{
		// Returns tracked entities for every phrase whose Language equals langTarget exactly.
		return await _context.Phrases
			.Where(p => p.Language == langTarget)
			.ToListAsync(ct);
	}
}

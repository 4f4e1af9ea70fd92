/*
 * Declares master data reads: categories and roles per language, and localized role and category
 * options.
 */
using System.Collections.Generic;
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces;
public interface IMasterDataRepository
{
    Task<List<Category>> GetCategoriesByLangAsync(string lang, CancellationToken ct = default);
    Task<List<Role>> GetRolesByLangAsync(string lang, CancellationToken ct = default);
    /// <summary>
    /// fallbackChain defaults to null through null!, so an omitted chain arrives as null despite
    /// its non-nullable type; autoTranslateIfMissing defaults to true.
    /// </summary>
    Task<List<LocalizedOption>> GetRoleOptionsAsync(string transLang, bool autoTranslateIfMissing = true, string[] fallbackChain = null!, CancellationToken ct = default);
    Task<List<LocalizedOption>> GetCategoryOptionsAsync(string transLang, bool autoTranslateIfMissing = true, string[] fallbackChain = null!, CancellationToken ct = default);
}

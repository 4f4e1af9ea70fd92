namespace RenraVel.Services.Translators;

/// <summary>
/// Describes a translatable field: table, column, format rules, etc.
/// </summary>
public record TranslatableField(
    string Table,
    string Field,
    bool IsHtml,
    bool AllowNoTranslate 
);

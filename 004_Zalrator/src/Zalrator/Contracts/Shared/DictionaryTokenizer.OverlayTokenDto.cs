/*
 * Token record in which every field except Text is nullable.
 */
namespace Zalrator.Contracts.Shared;

public sealed record OverlayTokenDto(
	string Text,
	string? LexemeKey,
	string? Lemma,
	string? Reading,
	string? Pos
);

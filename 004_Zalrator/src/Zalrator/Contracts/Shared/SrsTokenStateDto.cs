/*
 * Record pairing a term key with an integer grade.
 */
namespace Zalrator.Contracts.Shared;

public record SrsTokenStateDto(
	string TermKey,
	int Grade
);

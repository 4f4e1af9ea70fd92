/*
 * Immutable positional record holding a cue's Start, End and Text, compared by value.
 */
namespace Zalrator.Contracts.Shared;

public record Cue2(double Start, double End, string Text);

/*
 * Carries a points change as an integer delta, together with a reason and a note.
 */
namespace Zalrator.Contracts.Shared;

public record AdjustPointsRequest(int Delta, string Reason, string Note);

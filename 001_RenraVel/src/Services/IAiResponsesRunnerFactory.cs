/*
 * Produces an AI runner, steered by optional provider, model and channel hints.
 */
namespace RenraVel.Services
{
    public interface IAiResponsesRunnerFactory
    {
        IAiResponsesRunner Create(string? providerHint = null, string? modelHint = null, string? channelOverride = null);
    }
}

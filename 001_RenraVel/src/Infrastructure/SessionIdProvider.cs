/*
 * Gives out a session id that is replaced by a new GUID once more than 30 minutes have passed
 * since the last Touch. GetSessionId does not refresh the activity time itself, so callers must
 * call Touch to keep the id.
 */
using System;

namespace RenraVel.Infrastructure;

public sealed class SessionIdProvider : ISessionIdProvider
{
    private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(30);
    private string _sessionId = Guid.NewGuid().ToString();
    private DateTime _lastActiveUtc = DateTime.UtcNow;

    public string GetSessionId()
    {
        if (DateTime.UtcNow - _lastActiveUtc > Timeout)
            _sessionId = Guid.NewGuid().ToString();

        return _sessionId;
    }

    public void Touch()
    {
        _lastActiveUtc = DateTime.UtcNow;
    }
}

/*
 * Contract exposing a session id string and a parameterless Touch call.
 */
using System.Security.Cryptography;
using Microsoft.Maui.Storage;

namespace RenraVel.Infrastructure
{
    public interface ISessionIdProvider
    {
        string GetSessionId();
        void Touch();
    }

}

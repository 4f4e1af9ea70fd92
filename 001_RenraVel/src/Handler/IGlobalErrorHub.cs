/*
 * Contract for a shared error channel: Raise publishes an exception to ErrorRaised subscribers.
 */
namespace RenraVel.Handler;

using System;

public interface IGlobalErrorHub
{
    event EventHandler<Exception>? ErrorRaised;
    void Raise(Exception ex);
}

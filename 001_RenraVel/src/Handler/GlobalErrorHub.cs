/*
 * Sends every reported exception to the ErrorRaised event. The constructor also subscribes to
 * unhandled AppDomain exceptions and unobserved task exceptions.
 */
using System.Threading.Tasks;

namespace RenraVel.Handler;

public sealed class GlobalErrorHub : IGlobalErrorHub
{
  public event EventHandler<Exception>? ErrorRaised;

  public GlobalErrorHub()
  {
    AppDomain.CurrentDomain.UnhandledException += (s, e) =>
    {
      // ExceptionObject is typed as object, so a thrown non-Exception object is not forwarded.
      if (e.ExceptionObject is Exception ex)
      {
        Raise(ex);
      }
    };

    TaskScheduler.UnobservedTaskException += (s, e) =>
    {
      Raise(e.Exception);
      e.SetObserved();
    };
  }

  public void Raise(Exception ex)
  {
    ErrorRaised?.Invoke(this, ex);
  }
}

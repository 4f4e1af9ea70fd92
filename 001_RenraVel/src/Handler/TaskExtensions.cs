/*
 * Reports a task's failure to the hub without awaiting it.
 */
using System.Threading.Tasks;

namespace RenraVel.Handler;

public static class TaskExtensions
{
  public static void FireAndForget(this Task task, IGlobalErrorHub hub)
  {
    task.ContinueWith(t =>
    {
      if (t.Exception is not null)
      {
        // A fault surfaces as an AggregateException, so its first inner exception is raised when
        // one exists.
        var ex = t.Exception.InnerException ?? t.Exception;
        hub.Raise(ex);
      }
    }, TaskContinuationOptions.OnlyOnFaulted);
  }
}

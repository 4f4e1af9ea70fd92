using CommunityToolkit.Mvvm.Input;

namespace RenraVel.Handler;

public static class AsyncRelayCommandFactory
{
  // Wraps async work and reports errors to the hub.
  public static IAsyncRelayCommand Safe(
    Func<Task> execute,
    IGlobalErrorHub hub,
    AsyncRelayCommandOptions options = AsyncRelayCommandOptions.None)
  {
    // Exceptions are caught, so the command's task always completes normally and ExecutionTask
    // never shows as faulted.
    return new AsyncRelayCommand(async () =>
    {
      try
      {
        await execute();
      }
      catch (Exception ex)
      {
        hub.Raise(ex);
      }
    }, options);
  }

  // Param overload.
  public static IAsyncRelayCommand<T> Safe<T>(
    Func<T, Task> execute,
    IGlobalErrorHub hub,
    AsyncRelayCommandOptions options = AsyncRelayCommandOptions.None)
  {
    return new AsyncRelayCommand<T>(async p =>
    {
      try
      {
        await execute(p);
      }
      catch (Exception ex)
      {
        hub.Raise(ex);
      }
    }, options);
  }

  // If the ViewModel has its own try/catch, use this to only enable async flow.
  public static IAsyncRelayCommand Flow(Func<Task> execute)
  {
    // There is no catch here. Errors reach the task scheduler, so the caller must handle them
    // itself.
    return new AsyncRelayCommand(execute, AsyncRelayCommandOptions.FlowExceptionsToTaskScheduler);
  }

  // Param overload of flow-only async command.
  public static IAsyncRelayCommand<T> Flow<T>(Func<T, Task> execute)
  {
    return new AsyncRelayCommand<T>(execute, AsyncRelayCommandOptions.FlowExceptionsToTaskScheduler);
  }
}

/*
 * Runs a caller's mutate-and-save delegate, and on an EF Core concurrency conflict runs the
 * optional onConflict callback and then rethrows the same exception.
 */
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Helpers;
public static class ConcurrencyHelper
{
    public static async Task SaveWithLwwAsync(
        Func<Task> mutateAndSave,
        Action? onConflict = null)
    {
        try
        {
            await mutateAndSave();
        }
        catch (DbUpdateConcurrencyException)
        {
            onConflict?.Invoke();

            throw;
        }
    }
}

/*
 * Passes Shell navigation through a one-slot semaphore so that only one GoToAsync runs at a time.
 * It ignores blank routes and routes equal to the current location, compared case-insensitively,
 * and turns plain routes into absolute ones for root navigation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zalrator.Domain.ValueObjects;
using RenraVel.Services.Api;


namespace RenraVel.Infrastructure;

public sealed class AppNavigator : IAppNavigator
{
    private readonly SemaphoreSlim _navLock = new(1, 1);

    public async Task GoToAsync(string route, bool animate = false)
    {
        if (string.IsNullOrWhiteSpace(route)) return;


        await _navLock.WaitAsync();
        try
        {


            if (string.Equals(Shell.Current?.CurrentState?.Location?.ToString() ?? "",
                              route, StringComparison.OrdinalIgnoreCase))
                return;

            await Shell.Current.GoToAsync((ShellNavigationState)route, animate);
        }
        finally { _navLock.Release(); }
    }

    public async Task GoToRootAsync(string route, bool animate = false)
    {
        if (string.IsNullOrWhiteSpace(route)) return;


        // "Home" or "/Home" becomes "//Home"; a route that already starts with "//" is unchanged.
        if (!route.StartsWith("//", StringComparison.Ordinal))
            route = "//" + route.TrimStart('/');

        await GoToAsync(route, animate);
    }
}

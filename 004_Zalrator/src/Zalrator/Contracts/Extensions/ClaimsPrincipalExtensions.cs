/*
 * Reads an authenticated user's id from claims, preferring NameIdentifier, then "sub", then "uid";
 * a missing or unauthenticated identity returns false.
 */
using System.Security.Claims;

namespace Zalrator.Contracts.Extensions;

public static class ClaimsPrincipalExtensions
{
    public static bool TryGetUserId(this ClaimsPrincipal user, out string? userId)
    {
        userId = null;

        if (user?.Identity is null || user.Identity.IsAuthenticated == false)
            return false;

        // The first claim present wins even if blank: an empty NameIdentifier fails the call
        // instead of falling through to "sub".
        var id =
            user.FindFirst(ClaimTypes.NameIdentifier)?.Value
            ?? user.FindFirst("sub")?.Value
            ?? user.FindFirst("uid")?.Value;

        if (string.IsNullOrWhiteSpace(id))
            return false;

        userId = id;
        return true;
    }
}

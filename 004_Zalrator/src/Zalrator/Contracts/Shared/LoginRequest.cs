/*
 * Pairs a user id with an email address for a login request.
 */
using Zalrator.Contracts.Shared;

namespace Zalrator.Contracts.Shared;

public record LoginRequest(
    string UserId,
    string Email
);

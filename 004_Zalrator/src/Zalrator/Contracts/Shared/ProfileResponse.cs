/*
 * Profile data for one user, where the registration time may be null.
 */
using Zalrator.Domain;
using System;

namespace Zalrator.Contracts.Shared;
public record ProfileResponse(
    string UserId,
    string UserName,
    string Email,
    string DisplayName,
    AccountStatus Status,
    bool EmailVerified,
    DateTimeOffset? RegisteredAt,
    string Culture
);

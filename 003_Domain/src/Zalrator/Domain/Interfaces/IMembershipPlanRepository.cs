/*
 * Declares reads of all membership plans, of one plan by code, and of the feature name list.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces;

public interface IMembershipPlanRepository
{
    Task<List<MembershipPlan>> GetAllPlansAsync(CancellationToken ct = default);
    Task<MembershipPlan> GetPlanByCodeAsync(string planId, CancellationToken ct = default);
    Task<List<string>> GetFeaturesAsync(CancellationToken ct = default);
}

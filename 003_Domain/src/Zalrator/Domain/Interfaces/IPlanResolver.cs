/*
 * Declares a single lookup that resolves a user id to a plan code string.
 */
namespace Zalrator.Domain.Interfaces;
public interface IPlanResolver
{
    Task<string> GetPlanCode(string userId);
}

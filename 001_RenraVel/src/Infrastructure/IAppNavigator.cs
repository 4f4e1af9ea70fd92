/*
 * Route-based navigation contract. Animation is off unless the caller passes true.
 */
using System.Threading.Tasks;

namespace RenraVel.Infrastructure;

public interface IAppNavigator
{
    Task GoToAsync(string route, bool animate = false);
    Task GoToRootAsync(string route, bool animate = false);
}

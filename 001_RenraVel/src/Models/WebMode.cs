/*
 * Three modes: none, online, or offline from a cache. None is the enum's default value.
 */
namespace RenraVel.Models
{
    public enum WebMode
    {
        None,
        Online,
        CachedOffline
    }
}

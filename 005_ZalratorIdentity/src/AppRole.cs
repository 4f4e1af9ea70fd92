/*
 * Adds a system flag, a description and timestamps to the Identity role, mapped to table app_role.
 */
using Microsoft.AspNetCore.Identity;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Identity;

[Table("app_role")]
public class AppRole : IdentityRole
{
    public bool IsSystem { get; set; }

    [StringLength(100)]
    public string Description { get; set; } = "";

    /// <summary>
    /// Both timestamps default to the UTC time the object is constructed.
    /// </summary>
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdateddAt { get; set; } = DateTimeOffset.UtcNow;
}

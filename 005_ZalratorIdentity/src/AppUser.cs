/*
 * Extends the Identity user, mapped to table app_user, with profile fields, Google link data,
 * registration details, soft-delete and token-version fields, email-confirmation and
 * password-reset code hashes with expiry times, and audit fields.
 */
using Microsoft.AspNetCore.Identity;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Identity;

[Table("app_user")]
public class AppUser : IdentityUser
{
    /// <summary>顯示名稱</summary>
    [StringLength(30)]
    public string DisplayName { get; set; } = null!;

    public string? GoogleId { get; set; }
    public string? GoogleEmail { get; set; }
    public string? PictureUrl { get; set; }
    public bool IsGoogleLinked { get; set; }
    public DateTimeOffset? GoogleLinkedAt { get; set; }
    public DateTimeOffset? LastGoogleLoginAt { get; set; }

    [StringLength(10)]
    public string EmailSource { get; set; } = null!;

    [StringLength(1)]
    public string RegisterSource { get; set; } = null!;

    [StringLength(10)]
    public string Culture { get; set; } = null!;

    public DateTimeOffset? RegisteredAt { get; set; }

    /// <summary>出生日期</summary>
    public DateTime? Birthday { get; set; }

    public bool IsDeleted { get; set; }
    public int TokenVersion { get; set; }


    /// <summary>
    /// Both timestamps default to the UTC time the object is constructed.
    /// </summary>
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;

    [StringLength(256)]
    public string? EmailConfirmCodeHash { get; set; }
    public DateTimeOffset? EmailConfirmCodeExpiresAt { get; set; }

    [StringLength(256)]
    public string? PasswordResetCodeHash { get; set; }
    public DateTimeOffset? PasswordResetCodeExpiresAt { get; set; }

    /// <summary>使用者使用時區</summary>
    [StringLength(50)]
    public string TimeZoneId { get; set; } = TimeZoneInfo.Local.Id;

    [Required, MaxLength(20)]
    public string SubscriptionLevel { get; set; } = string.Empty;
    
    [StringLength(10)]
    public string? CreatedBy { get; set; }

    [StringLength(10)]
    public string? UpdatedBy { get; set; }

}

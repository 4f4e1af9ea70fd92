using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>
    /// 使用者登入工作階段 (Session) 記錄。
    /// 每一次登入、重新整理 Token、登出都會新增一筆紀錄。
    /// </summary>
    [Table("user_session_entity")]
    public class UserSessionEntity
    {
        /// <summary>工作階段紀錄唯一 ID (GUID)</summary>
        [Key]
        public Guid SessionId { get; set; } = Guid.NewGuid();

        /// <summary>會員 ID</summary>
        [Required, MaxLength(10)]
        public string UserId { get; set; } = null!;

        /// <summary>工作階段動作（Login/Refresh/Logout/Revoke）</summary>
        [MaxLength(50)]
        public string Action { get; set; } = "";

        /// <summary>關聯的 Refresh Token Hash</summary>
        [Required, MaxLength(256)]
        public string RefreshTokenHash { get; set; } = null!;

        /// <summary>Refresh Token 過期時間</summary>
        public DateTimeOffset RefreshTokenExpiresAt { get; set; }

        /// <summary>此工作階段被撤銷的時間 (NULL = 仍有效)</summary>
        public DateTimeOffset? RevokedAt { get; set; }

        /// <summary>撤銷原因說明</summary>
        public string? RevokedReason { get; set; }

        /// <summary>客戶端使用的 Token 版本（支援強制登出）</summary>
        public int TokenVersionAtIssue { get; set; }

        /// <summary>登入 IP 位址 (IPv4 或 IPv6)</summary>
        [MaxLength(64)]
        public string? IpAddress { get; set; }

        /// <summary>瀏覽器 / App User-Agent 字串</summary>
        [MaxLength(256)]
        public string? UserAgent { get; set; }

        /// <summary>裝置名稱</summary>
        [MaxLength(256)]
        public string? DeviceName { get; set; }

        /// <summary>平台</summary>
        [MaxLength(64)]
        public string? Platform { get; set; }

        /// <summary>App 版本</summary>
        [MaxLength(32)]
        public string? AppVersion { get; set; }

        /// <summary>工作階段紀錄建立時間 (UTC)</summary>
        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    }
}

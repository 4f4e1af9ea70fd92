using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>
    /// OAuth跳转流程临时会话表，对应数据表 oauth_flow_session。
    /// 用于拆分多轮用户验证（邀请码、Google登录等）状态。
    /// </summary>
    [Table("oauth_flow_session")]
    public class OauthFlowSession
    {
        /// <summary>
        /// 流程会话ID，主键
        /// </summary>
        [Key]
        [StringLength(40)]
        public string SessionId { get; set; }

        /// <summary>
        /// 邀请码，可选
        /// </summary>
        [StringLength(20)]
        public string InvitationCode { get; set; } = "";

        /// <summary>
        /// 登录提供者，固定值Google
        /// </summary>
        [StringLength(20)]
        public string Provider { get; set; } = "Google";

        /// <summary>
        /// 流程状态，默认Pending
        /// </summary>
        [StringLength(30)]
        public string Status { get; set; } = "Pending";

        /// <summary>
        /// 用户ID，登录成功后填写
        /// </summary>
        [StringLength(10)]
        public string? UserId { get; set; }

        /// <summary>
        /// 临时登录结果数据，JSON格式
        /// </summary>
        public string? ResultJson { get; set; }

        /// <summary>
        /// 创建时间，使用DateTimeOffset保证时区正确
        /// </summary>
        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// 最后更新时间
        /// </summary>
        public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// 过期时间，用于清理临时会话
        /// </summary>
        public DateTimeOffset ExpiresAt { get; set; } = DateTimeOffset.UtcNow.AddMinutes(20);
    }
}

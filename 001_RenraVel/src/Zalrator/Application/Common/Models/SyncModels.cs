/*
 * Data carriers. UserSpeakingLearningInfoDto is the body the speaking-info helper signs. Each new
 * ConsumptionRedeemReportDto defaults to a redeem count of 1, its UTC creation time, and a fresh
 * hyphenated GUID as its idempotency key.
 */
using System;
using System.Text.Json.Serialization;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Enums;

namespace Zalrator.Application.Common.Models
{
    public class ConsumptionRedeemReportDto
    {
        public Guid CatalogItemId { get; set; }
        public Guid OwnershipId { get; set; }
        public int Redeem { get; set; } = 1;
        public DateTime ReportedAt { get; set; } = DateTime.UtcNow;
        public string IdempotencyKey { get; set; } = Guid.NewGuid().ToString("D"); // 建議用 UUID

    }
    public class UserSpeakingLearningInfoDto
    {
        public int LanguageId { get; set; }
        public int SpeakingId { get; set; }
    }
}

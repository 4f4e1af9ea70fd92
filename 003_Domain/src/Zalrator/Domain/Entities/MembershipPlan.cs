using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>A subscription plan, keyed by its full code (e.g. STD-M, PRO-Y).</summary>
    [Table("membership_plan")]
    public class MembershipPlan
    {
        [Key, Required, MaxLength(20)]
        public string PlanCode { get; set; } = null!;
    }
}

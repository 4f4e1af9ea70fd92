/*
 * Lists where a credit entry comes from, covering grants, purchases, free rewards, refunds,
 * adjustments, usage and transfers, with Unknown set apart at 99.
 */
using System.ComponentModel.DataAnnotations;

/// <summary>點數來源</summary>
public enum CreditSource
{
    [Display(Name = "[來源]")]
    None = 0,
    MonthlyGrant = 1,
    Purchase = 2,
    PromoDiscount = 3,
    FreeVistorApp = 4,
    FreeRegistered = 5,
    FreeInvite = 6,
    FreeInvited = 7,
    FreeAd = 8,
    AdminGrant = 9,
    Refund = 10,
    Adjustment = 11,
    Usage = 12,
    Transfered = 13,
    Unknown = 99,
}

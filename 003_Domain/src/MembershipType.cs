/*
 * Membership tiers numbered Visitor 0 to Premium 4, each tagged with a three-letter Description
 * code.
 */
using System.ComponentModel;

/// <summary>會員等級</summary>
public enum MembershipType
{
    [Description("VST")]
    Visitor = 0,
    [Description("REG")]
    Registered = 1,
    [Description("STD")]
    Standard = 2,
    [Description("PRO")]
    Pro = 3,
    [Description("PRM")]
    Premium = 4,
}

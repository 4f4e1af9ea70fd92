namespace Zalrator.Contracts.Extensions;

public static class MembershipExtensions
{
    /// <summary>
    /// Plan codes are the enums' Description codes: Standard maps to STD, Pro to PRO and Premium to PRM.
    /// Unknown values count as Visitor.
    /// </summary>
    public static string ToPlanCode(this MembershipType ms) => ms switch
    {
        MembershipType.Visitor => "VST",
        MembershipType.Registered => "REG",
        MembershipType.Standard => "STD",//Standard
        MembershipType.Pro => "PRO", // Professional
        MembershipType.Premium => "PRM",//Premium
        _ => "VST" // 預設給 Visitor
    };
}

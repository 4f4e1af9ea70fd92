namespace Zalrator.Contracts.Extensions;

public static class MembershipExtensions
{
    /// <summary>
    /// Plan codes don't follow the enum names: Basic maps to STD, Premium to PRO and Master to PRM.
    /// Unknown values count as Visitor.
    /// </summary>
    public static string ToPlanCode(this MembershipType ms) => ms switch
    {
        MembershipType.Visitor => "VST",
        MembershipType.Registered => "REG",
        MembershipType.Basic => "STD",//Standard
        MembershipType.Premium => "PRO", // Professional改成Premium
        MembershipType.Master => "PRM",//Premium
        _ => "VST" // 預設給 Visitor
    };
}

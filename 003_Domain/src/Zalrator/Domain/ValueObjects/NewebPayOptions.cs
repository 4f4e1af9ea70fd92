/*
 * Holds merchant credentials, hash key and IV, a version and gateway, return, notify and
 * client-back URLs, bound from the configuration section named SectionName.
 */
namespace Zalrator.Domain.ValueObjects;

public sealed class NewebPayOptions
{
    // ✅ 關鍵：綁定的設定區段名稱
    public const string SectionName = "NewebPay";

    /// <summary>
    /// Every string except Version starts empty, so a missing setting shows up as "" rather than
    /// null.
    /// </summary>
    public string MerchantID { get; set; } = "";
    public string HashKey { get; set; } = "";
    public string HashIV { get; set; } = "";
    public string Version { get; set; } = "2.0";
    public string GatewayUrl { get; set; } = "";
    public string ReturnURL { get; set; } = "";
    public string NotifyURL { get; set; } = "";
    public string ClientBackURL { get; set; } = "";
} 

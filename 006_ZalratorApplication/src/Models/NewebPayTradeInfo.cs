/*
 * Holds the trade fields for a NewebPay payment request. Each property is serialized by
 * System.Text.Json under the name in its JsonPropertyName attribute, so renaming a C# property
 * leaves the serialized name unchanged.
 */
using System.Text.Json.Serialization;

namespace Zalrator.Application.Models;

public sealed class NewebPayTradeInfo
{
    [JsonPropertyName("MerchantID")]
    public string MerchantID { get; set; } = default!;

    [JsonPropertyName("TimeStamp")]
    public long TimeStamp { get; set; } // 建議 Unix seconds

    [JsonPropertyName("MerchantOrderNo")]
    public string MerchantOrderNo { get; set; } = default!; // 自訂單號

    /// <summary>
    /// The amount is an int, so a fractional amount cannot be carried.
    /// </summary>
    [JsonPropertyName("Amt")]
    public int Amt { get; set; }

    [JsonPropertyName("ItemDesc")]
    public string ItemDesc { get; set; } = default!;

    /// <summary>
    /// Unless a caller sets them, RespondType and Version serialize with the defaults shown.
    /// </summary>
    [JsonPropertyName("RespondType")]
    public string RespondType { get; set; } = "JSON";

    [JsonPropertyName("Version")]
    public string Version { get; set; } = "2.0";

    [JsonPropertyName("ReturnURL")]
    public string? ReturnURL { get; set; }

    [JsonPropertyName("NotifyURL")]
    public string? NotifyURL { get; set; }

    [JsonPropertyName("ClientBackURL")]
    public string? ClientBackURL { get; set; }
}

using System.Net.Http;
using System.Text;
using System.Text.Json;
using Zalrator.Contracts.Shared;

namespace RenraVel.Helpers;

/// <summary>
/// 提供安全且統一的 JSON 序列化工具方法。
/// 集中管理 JsonSerializerOptions 與常見序列化用途（HTTP Content 建立）。
/// </summary>
public static class SerializeHelper
{
    /// <summary>
    /// 將物件序列化為 StringContent（可直接用於 HttpClient 請求）。
    /// 預設使用 <see cref="JsonOptions.Web"/>，支援 camelCase 與 UTF-8。
    /// </summary>
    public static StringContent ToJsonContent(this object data, JsonSerializerOptions? options = null)
    {
        // Falls back to JsonOptions.Web, the same default DeserializeHelper uses, so both sides of
        // a round trip agree on naming.
        options ??= JsonOptions.Web;
        var json = JsonSerializer.Serialize(data, options);
        // The body is encoded as UTF-8 and labelled application/json.
        return new StringContent(json, Encoding.UTF8, "application/json");
    }

    /// <summary>
    /// 將物件序列化為 JSON 字串（例如用於快取、日誌或預覽）。
    /// </summary>
    public static string ToJsonString(object data, JsonSerializerOptions? options = null)
    {
        options ??= JsonOptions.Web;
        return JsonSerializer.Serialize(data, options);
    }
}

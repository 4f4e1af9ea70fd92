using System;
using System.Text.Json;
using Zalrator.Contracts.Shared;

namespace RenraVel.Helpers;

/// <summary>
/// 安全的 JSON 反序列化工具，支援 ServiceResult&lt;T&gt; 自動解包。
/// </summary>
public static class DeserializeHelper
{
    /// <summary>
    /// 智能反序列化 JSON。
    /// 若 JSON 是 ServiceResult&lt;T&gt; 格式會自動解包，否則直接反序列化為 T。
    /// </summary>
    public static T? DeserializeSmart<T>(string json, JsonSerializerOptions? options = null)
    {
        options ??= JsonOptions.Web;

        // First attempt: read the JSON as a ServiceResult<T> wrapper. A wrapper whose Success is
        // false is not returned, so the same JSON is then parsed directly as T.
        try
        {
            // 嘗試當作 ServiceResult<T>
            var result = JsonSerializer.Deserialize<ServiceResult<T>>(json, options);
            if (result is not null && result.Success)
                return result.Data;
        }
        catch
        {
            // 不是 ServiceResult 格式，忽略
        }

        try
        {
            // 否則直接當作 T
            return JsonSerializer.Deserialize<T>(json, options);
        }
        catch (Exception ex)
        {
            // Neither shape could be read, so the failure is logged and default is returned: null
            // for reference types and zero for value types.
            Console.WriteLine("[DeserializeHelper] 解析失敗: " + ex.Message);
            return default;
        }
    }

    /// <summary>
    /// 嚴格模式：只解析 ServiceResult&lt;T&gt;，若不符合則回傳 null。
    /// </summary>
    public static ServiceResult<T>? DeserializeServiceResult<T>(string json, JsonSerializerOptions? options = null)
    {
        options ??= JsonOptions.Web;

        try
        {
            // Success is not checked here, so callers must inspect it. A JSON literal null also
            // yields null without an exception.
            return JsonSerializer.Deserialize<ServiceResult<T>>(json, options);
        }
        catch (Exception ex)
        {
            Console.WriteLine("[DeserializeHelper] 解析 ServiceResult 失敗: " + ex.Message);
            return null;
        }
    }
}

/*
 * Reads the packaged reading.html template and substitutes every {{CONTENT}} marker with the
 * given, already tokenized markup, unescaped.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using RenraVel.Helpers;
using Microsoft.Maui.Storage;

namespace RenraVel.Helpers;

public static class HtmlTemplateLoader
{
    /// <summary>
    /// 讀取閱讀 HTML 模板並替換內容
    /// </summary>
    public static async Task<string> LoadReadingHtmlAsync(string tokenizedContent)
    {
        using var stream = await FileSystem.OpenAppPackageFileAsync("reading.html");
        using var reader = new StreamReader(stream);
        var template = await reader.ReadToEndAsync();

        // 替換 {{CONTENT}}
        return template.Replace("{{CONTENT}}", tokenizedContent);
    }
}

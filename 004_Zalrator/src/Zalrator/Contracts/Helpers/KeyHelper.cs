/*
 * Derives hex digest keys from strings: an MD5 key built from text and a from/to pair, plus full
 * and shortened SHA-256 digests.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Zalrator.Contracts.Helpers;

public class KeyHelper
{
    public static string BuildKey(string text, string from, string to)
    {
        text = text.Trim();

        // Only from and to are lowercased and only text is trimmed, so "Hello" and "hello" still
        // give different keys.
        string raw = $"{from.ToLowerInvariant()}||{to.ToLowerInvariant()}||{text}";

        using var md5 = MD5.Create();
        var bytes = Encoding.UTF8.GetBytes(raw);
        var hash = md5.ComputeHash(bytes);

        return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
    }

    public static string Sha256(string input)
    {
        using var sha = SHA256.Create();
        byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
        return Convert.ToHexString(bytes); // 大寫 HEX
    }

    public static string Sha256_24(string input)
    {
        using var sha = SHA256.Create();
        byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
        // Keeps the first 24 hex characters (96 bits) and lowercases them, whereas Sha256 returns
        // all 64 characters in uppercase.
        return Convert.ToHexString(bytes).Substring(0, 24).ToLowerInvariant();
    }
}

/*
 * Derives a sense key by trimming and lowercasing seven fields, with null treated as empty,
 * joining them with '|' and hashing the result with SHA-1.
 */
using System.Security.Cryptography;
using System.Text;

namespace Zalrator.Application.Helpers;

public static class SenseKeyBuilder
{
    public static string Build(
        string provider,
        string langTarget,
        string langNative,
        string? pos,
        string? lemma,
        string? meaning,
        string? definition)
    {
        var raw = $"{N(provider)}|{N(langTarget)}|{N(langNative)}|{N(pos)}|{N(lemma)}|{N(meaning)}|{N(definition)}";
        return Sha1Hex(raw);

        static string N(string? s) => (s ?? "").Trim().ToLowerInvariant();
    }

    private static string Sha1Hex(string raw)
    {
        var bytes = SHA1.HashData(Encoding.UTF8.GetBytes(raw));
        // The 20-byte digest becomes 40 lowercase hex characters.
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }
}

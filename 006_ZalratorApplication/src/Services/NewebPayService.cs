/*
 * Builds encrypted checkout forms for the payment gateway and verifies the gateway's payment
 * callbacks. On the way out, an order becomes a trade-info record that is form-url-encoded,
 * AES-CBC encrypted with the configured HashKey and HashIV, and hex-encoded. It is then signed
 * with a SHA-256 digest over the key, the hex ciphertext and the IV. On the way in, the same
 * digest is recomputed over the received TradeInfo and compared before decrypting, and the JSON
 * payload's fields are read. Both directions share one key and IV, so the encrypt, decrypt and
 * hash helpers must agree on encoding and hex format.
 */
using Zalrator.Application.Models;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Payments;
using Zalrator.Domain.ValueObjects;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Zalrator.Application.Services;

public sealed class NewebPayService : INewebPayService
{
    private readonly NewebPayOptions _options;
    private readonly ILogger<NewebPayService> _logger;

    public NewebPayService(
        IOptions<NewebPayOptions> opt,
        ILogger<NewebPayService> logger)
    {
        _options = opt.Value;
        _logger = logger;
    }

    public Task<NewebPayMpgForm> CreateMpgFormAsync(
        PaymentOrder order,
        CancellationToken ct = default)
    {
        // The SHA is computed over the encrypted hex string, not the plain fields, so it must come
        // after encryption.
        var trade = BuildTradeInfo(order);

        var tradeInfo =
            EncryptAes256(
                ToFormUrlEncoded(trade),
                _options.HashKey,
                _options.HashIV);

        var tradeSha =
            ComputeTradeSha(
                tradeInfo,
                _options.HashKey,
                _options.HashIV);

        // No I/O happens; the form is returned as an already completed task.
        return Task.FromResult(new NewebPayMpgForm
        {
            GatewayUrl = _options.GatewayUrl,
            MerchantID = _options.MerchantID,
            TradeInfo = tradeInfo,
            TradeSha = tradeSha,
            Version = _options.Version
        });
    }

    /// <summary>
    /// MerchantID is compared ordinally and case-sensitively before any hashing. The digest
    /// comparison ignores case, so a lowercase digest still matches the uppercase one computed
    /// here. Decryption and JSON errors are not caught and reach the caller.
    /// </summary>
    public NewebPayPaymentResult ParseAndValidateCallbackX(NewebPayNotifyRequest req)
    {
        if (!string.Equals(
            req.MerchantID,
            _options.MerchantID,
            StringComparison.Ordinal))
        {
            return new NewebPayPaymentResult
            {
                IsSuccess = false,
                Message = "MerchantID mismatch"
            };
        }

        var expectedTradeSha =
         ComputeTradeSha(
             req.TradeInfo,
             _options.HashKey,
             _options.HashIV);

        if (!string.Equals(
            expectedTradeSha,
            req.TradeSha,
            StringComparison.OrdinalIgnoreCase))
        {
            return new NewebPayPaymentResult
            {
                IsSuccess = false,
                Message = "TradeSha invalid"
            };
        }

        var decrypted =
         DecryptAes256(
             req.TradeInfo,
             _options.HashKey,
             _options.HashIV);


        var doc = JsonDocument.Parse(decrypted);
        var root = doc.RootElement;

        // GetProperty throws when Result or one of its fields is missing, and GetInt32 throws
        // unless Amt is a JSON integer that fits in int.
        var merchantOrderNo = root.GetProperty("Result").GetProperty("MerchantOrderNo").GetString() ?? "";
        var tradeNo = root.GetProperty("Result").GetProperty("TradeNo").GetString() ?? "";
        var amt = root.GetProperty("Result").GetProperty("Amt").GetInt32();
        var status = root.GetProperty("Status").GetString() ?? "";

        var isOuterSuccess = string.Equals(
                       req.Status,
                       "SUCCESS",
                       StringComparison.OrdinalIgnoreCase);

        var isDecryptSuccess =
                    string.Equals(
                        status,
                        "SUCCESS",
                        StringComparison.OrdinalIgnoreCase);

        // Success needs both the outer request Status and the decrypted Status to equal SUCCESS,
        // ignoring case; either one alone gives false.
        var isSuccess =
                    isOuterSuccess &&
                    isDecryptSuccess;

        var message = root.GetProperty("Message").GetString() ?? "";
        return new NewebPayPaymentResult
        {
            IsSuccess = isSuccess,
            Message = message,
            MerchantOrderNo = merchantOrderNo,
            TradeNo = tradeNo,
            Amt = amt
        };
    }

    private NewebPayPaymentResult Fail(string message)
           => new() { IsSuccess = false, Message = message };

    /// <summary>
    /// Trims both fields and rejects an empty, odd-length or non-hex TradeInfo before hashing, so
    /// the hex conversion during decryption cannot fail on format.
    /// </summary>
    public NewebPayPaymentResult ParseAndValidateCallback(NewebPayNotifyRequest req)
    {
        var info = (req.TradeInfo ?? "").Trim();
        var sha = (req.TradeSha ?? "").Trim();

        // 1) 基本檢查：TradeInfo/TradeSha 是否為空、是否為 hex        
        if (info.Length == 0) return Fail("TradeInfo empty");
        // Each byte is two hex characters, so a length such as 33 cannot be ciphertext.
        if (info.Length % 2 != 0) return Fail($"TradeInfo hex length odd: {info.Length}");

        if (!info.All(Uri.IsHexDigit))
            return Fail($"TradeInfo not hex");

        // 2) SHA 驗章
        var expectedSha = ComputeTradeSha(info, _options.HashKey, _options.HashIV);
        // The digest is checked on the trimmed TradeInfo before decrypting, so an altered payload
        // is turned away without running the cipher.
        if (!expectedSha.Equals(sha, StringComparison.OrdinalIgnoreCase))
            return Fail("TradeSha mismatch");
                
        // 3) AES 解密
        string decrypted;
        // Only CryptographicException becomes a Fail result; JSON parsing and property errors
        // below still propagate as exceptions.
        try
        {
            decrypted = DecryptAes256(info, _options.HashKey, _options.HashIV);
        }
        catch (CryptographicException ex)
        {
            // 故意做成可診斷但不洩漏金鑰
            _logger.LogError(ex, "Decrypt failed. TradeInfoLen={len}", info.Length);
            return Fail("Decrypt failed");
        }

        var doc = JsonDocument.Parse(decrypted);
        var root = doc.RootElement;

        var merchantOrderNo = root.GetProperty("Result").GetProperty("MerchantOrderNo").GetString() ?? "";
        var tradeNo = root.GetProperty("Result").GetProperty("TradeNo").GetString() ?? "";
        var amt = root.GetProperty("Result").GetProperty("Amt").GetInt32();
        var status = root.GetProperty("Status").GetString() ?? "";

        var isOuterSuccess = string.Equals(
                       req.Status,
                       "SUCCESS",
                       StringComparison.OrdinalIgnoreCase);

        var isDecryptSuccess =
                    string.Equals(
                        status,
                        "SUCCESS",
                        StringComparison.OrdinalIgnoreCase);

        var isSuccess =
                    isOuterSuccess &&
                    isDecryptSuccess;

        var message = root.GetProperty("Message").GetString() ?? "";

        return new NewebPayPaymentResult
        {
            IsSuccess = isSuccess,
            Message = message,
            MerchantOrderNo = merchantOrderNo,
            TradeNo = tradeNo,
            Amt = amt
        };
    }

    private NewebPayTradeInfo
          BuildTradeInfo(PaymentOrder order)
    {
        // TimeStamp is Unix seconds in UTC, taken when the form is built.
        var timestamp =
            DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        // Amt casts FinalAmount to int, dropping any fraction, so 199.9 becomes 199. ReturnURL
        // gets ?orderNo= and the order number appended.
        return new NewebPayTradeInfo
        {
            MerchantID = _options.MerchantID,
            RespondType = "JSON",
            TimeStamp = timestamp,
            Version = _options.Version,

            MerchantOrderNo = order.OrderNo,
            Amt = (int)order.FinalAmount,
            ItemDesc = order.Description,

            ReturnURL = _options.ReturnURL + "?orderNo=" + order.OrderNo,
            NotifyURL = _options.NotifyURL,
            ClientBackURL = _options.ClientBackURL
        };
    }

    private static string ToFormUrlEncoded(
        NewebPayTradeInfo info)
    {
        var dict = new Dictionary<string, string>
        {
            ["MerchantID"] = info.MerchantID,
            ["RespondType"] = info.RespondType,
            ["TimeStamp"] = info.TimeStamp.ToString(),
            ["Version"] = info.Version,
            ["MerchantOrderNo"] = info.MerchantOrderNo,
            ["Amt"] = info.Amt.ToString(),
            ["ItemDesc"] = info.ItemDesc,
            ["ReturnURL"] = info.ReturnURL,
            ["NotifyURL"] = info.NotifyURL,
            ["ClientBackURL"] = info.ClientBackURL
        };

        // Null or empty values are left out rather than sent as empty pairs. Each value is escaped
        // with EscapeDataString, so a space becomes %20 and & becomes %26.
        return string.Join(
            "&",
            dict
                .Where(kv => !string.IsNullOrEmpty(kv.Value))
                .Select(kv =>
                    $"{kv.Key}={Uri.EscapeDataString(kv.Value)}"));
    }

    private static string EncryptAes256(
        string plainText,
        string key,
        string iv)
    {
        using var aes = Aes.Create();

        // Key and IV are the raw UTF-8 bytes of the option strings; Aes accepts only 16, 24 or
        // 32-byte keys and a 16-byte IV, so other lengths make these setters throw.
        aes.Key = Encoding.UTF8.GetBytes(key);
        aes.IV = Encoding.UTF8.GetBytes(iv);

        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;

        var encryptor = aes.CreateEncryptor();

        var data =
            Encoding.UTF8.GetBytes(plainText);

        var encrypted =
            encryptor.TransformFinalBlock(
                data,
                0,
                data.Length);

        // BitConverter gives dash-separated uppercase pairs; removing the dashes and lowercasing
        // gives plain hex, so bytes 0A FF become 0aff.
        return BitConverter
            .ToString(encrypted)
            .Replace("-", "")
            .ToLowerInvariant();
    }

    private static string DecryptAes256(string hexCipherText, string key, string iv)
    {
        var cipherBytes = Convert.FromHexString(hexCipherText);

        using var aes = Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes(key);
        aes.IV = Encoding.UTF8.GetBytes(iv);
        aes.Mode = CipherMode.CBC;
        // With no padding mode, the ciphertext must be a whole number of 16-byte blocks or
        // TransformFinalBlock throws. Any PKCS7 padding bytes stay in the output; cutting after
        // the last } drops them from the JSON text, and only when no brace exists is the whole
        // string trimmed instead.
        aes.Padding = PaddingMode.None;

        var bytes = aes.CreateDecryptor().TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
        var s = Encoding.UTF8.GetString(bytes);

        var last = s.LastIndexOf('}');
        if (last != -1)
            return s.Substring(0, last + 1);

        return s.Trim();
    }

    /// <summary>
    /// Reads pairs of characters as base-16 bytes; with an odd length the last character is
    /// ignored, so abc gives the single byte 0xAB.
    /// </summary>
    private static byte[] ConvertHexStringToBytes(string hex)
    {
        int numChars = hex.Length / 2;
        byte[] bytes = new byte[numChars];

        for (int i = 0; i < numChars; i++)
        {
            bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
        }

        return bytes;
    }

    private static string ComputeTradeSha(string tradeInfo, string key, string iv)
    {
        // The key, the hex TradeInfo and the IV are joined as HashKey=...&...&HashIV=... and
        // hashed as UTF-8; the result is 64 uppercase hex characters.
        string temp = $"HashKey={key}&{tradeInfo}&HashIV={iv}";
                
        using var sha = SHA256.Create();
        var data = Encoding.UTF8.GetBytes(temp); // encoding 必須與 HashIV 進行 Encrypt時的 encoding 相同
                
        var hash = sha.ComputeHash(data);

        return Convert
            .ToHexString(hash)
            .ToUpperInvariant();
    }


    /// <summary>
    /// Computes the same digest as ComputeTradeSha but formats it byte by byte in lowercase, then
    /// uppercases it, so both return identical strings.
    /// </summary>
    private static string ComputeTradeShaX(string tradeInfo, string hashKey, string hashIv)
    {
        string temp = $"HashKey={hashKey}&{tradeInfo}&HashIV={hashIv}";

        using var sha = SHA256.Create();
        var data = Encoding.UTF8.GetBytes(temp); // encoding 必須與 HashIV 進行 Encrypt時的 encoding 相同
        var hash = sha.ComputeHash(data);

        var sb = new StringBuilder();
        foreach (var b in hash)
            sb.Append(b.ToString("x2"));

        return sb.ToString().ToUpperInvariant();
    }
}

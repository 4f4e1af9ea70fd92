/*
 * Tests application code directly, without the app host. WordSegmenterRouter is checked for
 * tokens, readings and offsets in four languages, and for widening a caret or a drag to whole
 * tokens. NewebPayService is checked on its payment form and its callback checks, and
 * LessonSearchQueryParser on splitting a query into hashtags and keywords. The payment tests
 * rebuild the gateway's AES and SHA256 steps locally, so the service is checked against a separate
 * computation, not against itself.
 */
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Zalrator.Application.Helpers;
using Zalrator.Application.Reading;
using Zalrator.Application.Services;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.ValueObjects;

namespace RenraVel.Tests;

public class SegmenterTests
{
    /// <summary>
    /// xUnit makes a new instance of the class per test, so each test gets its own router.
    /// </summary>
    private readonly WordSegmenterRouter _router = new();

    // Expected: the Word tokens as "text@start[:reading]", in text order.
    [Theory]
    [InlineData("ja-JP", "東京でコーヒーを注文", "東京@0|コーヒー@3:こーひー|注文@8")]
    [InlineData("ko", "저는 한국어를 공부해요.", "저는@0:jeoneun|한국어를@3:hangugeoleul|공부해요@8:gongbuhaeyo")]
    [InlineData("zh-TW", "我喜欢学习中文。", "我@0:wo|喜欢@1:xi huan|学习@3:xue xi|中文@5:zhong wen")]
    [InlineData("en-US", "Don't stop the well-known show.", "Don't@0|stop@6|the@11|well-known@15|show@26")]
    public void Router_segments_each_language_into_words_with_readings(string lang, string text, string expected)
    {
        var tokens = _router.Tokenize(lang, text);

        var words = tokens.Where(t => t.Kind == SegmentTokenKind.Word)
            .Select(t => $"{t.Text}@{t.Start}" + (t.Reading is null ? "" : ":" + t.Reading));
        Assert.Equal(expected, string.Join("|", words));
        // Offsets point back at the token's own text, for every token the page may highlight.
        Assert.All(tokens, t => Assert.Equal(t.Text, text[t.Start..t.End]));
        // Each word's LexemeKey starts with the normalized language code and a colon.
        Assert.All(tokens.Where(t => t.Kind == SegmentTokenKind.Word),
            t => Assert.StartsWith(LangHelper.NormalizeLang(lang) + ":", t.LexemeKey));
    }

    [Fact]
    public void Caret_and_range_widen_to_whole_tokens()
    {
        const string text = "Don't stop the well-known show.";

        var at = _router.ResolveAt("en", text, 20);               // inside "well-known"
        // The end is exclusive: "well-known" runs from 15 to 25.
        Assert.Equal(("well-known", 15, 25), (at.Text, at.Start, at.End));

        // A drag from the middle of "stop" back to the middle of "the" (right to left).
        var range = _router.ResolveRange("en", text, 12, 8);
        Assert.Equal(("stop the", 6, 14), (range.Text, range.Start, range.End));
        Assert.Equal(new[] { "stop", "the" }, range.TokensInside.Select(t => t.Text));

        var zh = _router.ResolveRange("zh-CN", "我喜欢学习中文。", 2, 4);   // 欢学 -> 喜欢学习
        // Offsets 2 to 4 cover 欢学. Widening takes in 喜欢 (1 to 3) and 学习 (3 to 5), so the result
        // runs 1 to 5.
        Assert.Equal(("喜欢学习", 1, 5), (zh.Text, zh.Start, zh.End));

        var ko = _router.ResolveRange("ko", "저는 한국어를 공부해요.", 8, 3);   // right to left, from 공 back to 한 -> 한국어를
        // The range 3 to 8 ends exactly where 공부해요 starts. That exclusive end pulls nothing of it
        // in, and the trailing space is left out, so the result is 3 to 7.
        Assert.Equal(("한국어를", 3, 7), (ko.Text, ko.Start, ko.End));
    }
}

public class NewebPayTests
{
    /// <summary>
    /// A 32-byte key, as AES-256 needs.
    /// </summary>
    private const string Key = "0123456789abcdefABCDEF0123456789";   // 32 chars
    /// <summary>
    /// A 16-byte IV, one AES block.
    /// </summary>
    private const string IV = "fedcba9876543210";                   // 16 chars

    private readonly NewebPayService _svc = new(
        Options.Create(new NewebPayOptions
        {
            MerchantID = "MS3311",
            HashKey = Key,
            HashIV = IV,
            GatewayUrl = "https://gateway.example/MPG/mpg_gateway",
            ReturnURL = "https://app.example/pay/return",
            NotifyURL = "https://app.example/pay/notify",
        }),
        NullLogger<NewebPayService>.Instance);

    // What the gateway does: AES-256-CBC/PKCS7 to lower hex, and SHA256 over HashKey&hex&HashIV.
    private static Aes Cipher()
    {
        var aes = Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes(Key);
        aes.IV = Encoding.UTF8.GetBytes(IV);
        return aes;
    }

    private static string Encrypt(string plain)
    {
        using var aes = Cipher();
        // EncryptCbc pads with PKCS7 by default, and the result is written as lowercase hex.
        return Convert.ToHexStringLower(aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV));
    }

    /// <summary>
    /// Uppercase hex, since Convert.ToHexString gives uppercase, over the hex TradeInfo framed by
    /// the HashKey and HashIV fields.
    /// </summary>
    private static string Sha(string hex) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"HashKey={Key}&{hex}&HashIV={IV}")));

    /// <summary>
    /// Signs any TradeInfo correctly, so a refusal can only come from the TradeInfo itself.
    /// </summary>
    private static NewebPayNotifyRequest Signed(string tradeInfo) => new()
    {
        Status = "SUCCESS", MerchantID = "MS3311", Version = "2.0",
        TradeInfo = tradeInfo, TradeSha = Sha(tradeInfo),
    };

    [Fact]
    public async Task Mpg_form_round_trips_through_a_signed_callback_and_a_tampered_sha_is_refused()
    {
        var order = new PaymentOrder { OrderNo = "ORD20250101A", FinalAmount = 299m, Description = "Gold 1 month" };

        var form = await _svc.CreateMpgFormAsync(order);

        // The form's TradeSha must match a signature computed here over its TradeInfo.
        Assert.Equal(Sha(form.TradeInfo), form.TradeSha);
        using var aes = Cipher();
        // The form's TradeInfo decrypts to a query string of the trade fields.
        var fields = HttpUtility.ParseQueryString(
            Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromHexString(form.TradeInfo), aes.IV)));
        Assert.Equal(("MS3311", "ORD20250101A", "299", "Gold 1 month", "JSON"),
            (fields["MerchantID"], fields["MerchantOrderNo"], fields["Amt"], fields["ItemDesc"], fields["RespondType"]));
        // The return URL gains the order number as a query parameter.
        Assert.Equal("https://app.example/pay/return?orderNo=ORD20250101A", fields["ReturnURL"]);

        // The gateway's notify: the order's values back as encrypted JSON, signed the same way.
        var json = $$"""
            {"Status":"SUCCESS","Message":"授權成功","Result":{"MerchantID":"MS3311","Amt":{{fields["Amt"]}},
             "TradeNo":"23091812345678","MerchantOrderNo":"{{fields["MerchantOrderNo"]}}","PaymentType":"CREDIT"} }
            """;
        var callback = Signed(Encrypt(json));

        var result = _svc.ParseAndValidateCallback(callback);
        Assert.True(result.IsSuccess, result.Message);
        // Amt comes back as the whole number 299 from the decimal 299m on the order.
        Assert.Equal(("ORD20250101A", "23091812345678", 299, "授權成功"),
            (result.MerchantOrderNo, result.TradeNo, result.Amt, result.Message));

        var tampered = Signed(callback.TradeInfo);
        // Flips only the first character between A and B, so the signature differs in one
        // character.
        tampered.TradeSha = (tampered.TradeSha[0] == 'A' ? "B" : "A") + tampered.TradeSha[1..];
        var refused = _svc.ParseAndValidateCallback(tampered);
        Assert.False(refused.IsSuccess);
        Assert.Equal("TradeSha mismatch", refused.Message);
        // A refused callback leaves the order number empty rather than carrying the decrypted
        // value.
        Assert.Equal("", refused.MerchantOrderNo);
    }

    [Theory]
    [InlineData("", "TradeInfo empty")]
    [InlineData("abc", "TradeInfo hex length odd: 3")]
    [InlineData("zz12", "TradeInfo not hex")]
    [InlineData("00112233445566778899aabbccddee", "Decrypt failed")]   // signed, but 15 bytes: not a whole AES block
    public void Malformed_trade_info_is_refused_without_throwing(string tradeInfo, string message)
    {
        // Every case is signed, so the message names why the TradeInfo itself is refused. No
        // exception may escape.
        var result = _svc.ParseAndValidateCallback(Signed(tradeInfo));

        Assert.False(result.IsSuccess);
        Assert.Equal(message, result.Message);
    }
}

public class LessonSearchQueryTests
{
    [Fact]
    public void Hashtags_become_lowercase_tag_terms_and_the_rest_split_into_keywords()
    {
        // #Travel and #travel fold into one lowercase tag, and the doubled space yields no empty
        // keyword.
        var q = LessonSearchQueryParser.ParseQuery("#Travel tokyo  #日本 #travel ramen");

        Assert.Equal(new[] { "#travel", "#日本" }, q.Hashtags);
        Assert.Equal(new[] { "tokyo", "ramen" }, q.Keywords);
    }

    [Fact]
    public void Blank_query_searches_for_nothing()
    {
        // Whitespace only gives no hashtags and no keywords.
        var q = LessonSearchQueryParser.ParseQuery("   ");

        Assert.Empty(q.Hashtags);
        Assert.Empty(q.Keywords);
    }

    [Fact]
    public void A_tag_that_prefixes_another_tag_does_not_leave_a_fragment_keyword()
    {
        // Taking out #jp must not cut "pop" out of #jpop and leave it as a keyword.
        var q = LessonSearchQueryParser.ParseQuery("#jp #jpop songs");

        Assert.Equal(new[] { "#jp", "#jpop" }, q.Hashtags);
        Assert.Equal(new[] { "songs" }, q.Keywords);
    }
}

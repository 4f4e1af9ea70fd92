/*
 * Derives RegisterUrl from WebBaseUrl. A blank base gives "/Account/Register"; otherwise any
 * trailing slash is trimmed and "/Auth/Register" is appended.
 */
namespace Zalrator.Domain.Options;

public class AppUrlsOptions
{
    public string WebBaseUrl { get; set; } = string.Empty; // 通常是 http://localhost:5300

    // 這裡是關鍵：提供給 Web.UI 使用的「完整對外網址」
    public string RegisterUrl => string.IsNullOrWhiteSpace(WebBaseUrl)
        ? "/Account/Register"
        : $"{WebBaseUrl.TrimEnd('/')}/Auth/Register";
}

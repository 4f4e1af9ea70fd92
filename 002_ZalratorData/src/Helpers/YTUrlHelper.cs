/*
 * Extracts a video id from several YouTube URL shapes, returning an empty string for blank,
 * relative or unrecognized input.
 */
using System.Web;

namespace Zalrator.Data.Helpers;

public class YTUrlHelper
{
    public static string GetVideoId(string videoUrl)
    {
        if (string.IsNullOrWhiteSpace(videoUrl))
            return "";

        if (!Uri.TryCreate(videoUrl, UriKind.Absolute, out var uri))
            return "";

        // youtube.com/watch?v=xxxx
        if (uri.Host.Contains("youtube.com"))
        {
            // A youtube.com host without a v query value falls through to the embed and shorts
            // path checks below.
            var query = HttpUtility.ParseQueryString(uri.Query);
            var v = query["v"];
            if (!string.IsNullOrWhiteSpace(v))
                return v;
        }

        // youtu.be/xxxx
        if (uri.Host.Contains("youtu.be"))
        {
            // The whole path minus outer slashes is returned, so youtu.be/abc/ gives "abc" while
            // youtu.be/abc/def gives "abc/def".
            return uri.AbsolutePath.Trim('/');
        }

        // /embed/
        if (uri.AbsolutePath.Contains("/embed/"))
        {
            // Takes the first segment after /embed/, e.g. /embed/abc/x gives "abc".
            return uri.AbsolutePath.Split("/embed/")[1].Split('/')[0];
        }

        // /shorts/
        if (uri.AbsolutePath.Contains("/shorts/"))
        {
            return uri.AbsolutePath.Split("/shorts/")[1].Split('/')[0];
        }

        return "";
    }
}

/*
 * Wraps a domain Lesson for display in lists. The constructor copies its fields once, cuts both
 * titles to a display width of 40, builds the course badge text and picks a thumbnail URL. The
 * like state stays observable so it can change after creation. Title cutting weighs each character
 * with IsWideChar, while GetDisplayWidth only measures the ellipsis.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenraVel.ViewModels;

public partial class LessonWrapper : ObservableObject
{
    /// <summary>
    /// The wrapped entity; Course, Visibility, UpdatedAt and LangPair read from it on each access
    /// instead of from copies taken in the constructor.
    /// </summary>
    public Zalrator.Domain.Entities.Lesson Lesson { get; }

    public string LessonUid { get; }                  // 課程編號
    public string CourseUid { get; }                  // 課程編號
    public string LessonTitle { get; }                // 課程名稱
    public string NativeTitle { get; }                // 母語
    public LessonType LessonType { get; }             // 類型
    public string VideoId { get; }                    // 影片ID
    public string Duration { get; }                   // 影片長度
    public string Level { get; }                      // 難度
    public string Memo { get; }                       // 筆記
    public string Hashtags { get; }                   // Hashtags
    [ObservableProperty] private bool isLikedByCurrentUser;    // 使用者是否已按讚
    [ObservableProperty] private int likeCount;                // 按讚數
    public bool IsCourse { get; }                     // 是否為課程
    public string ChildLessonCount { get; } // 課程可顯示📚N
    /// <summary>
    /// Example: LangTarget "en" and LangNative "zh" give "en→zh".
    /// </summary>
    public string LangPair => Lesson.LangTarget + "→" + Lesson.LangNative;

    public Zalrator.Domain.Entities.Lesson Course => Lesson.Course;
    public VisibilityLevel Visibility => Lesson.Visibility;
    public Color VisibilityColor => Helpers.VisibilityColorHelper.GetColor(Lesson.Visibility);
    public DateTime UpdatedAt => Lesson.UpdatedAt;
    public string UpdatedAgo => Helpers.Common.Ago(UpdatedAt);

    [ObservableProperty] private string imageUrl;

    public LessonWrapper(Zalrator.Domain.Entities.Lesson lesson, bool isLikedByCurrentUser, int likeCount)
    {
        Lesson = lesson;

        LessonUid = lesson.LessonUid;   // ✅ 課程編號
        CourseUid = lesson.CourseUid;   // ✅ 課程編號
        LessonTitle = TruncateByDisplayWidth(lesson.LessonTitle, 40);
        NativeTitle = TruncateByDisplayWidth(lesson.NativeTitle, 40);

        this.LessonType = lesson.LessonType;
        this.VideoId = lesson.VideoId;           // ✅ 影片ID
        this.Duration = lesson.Duration;
        this.Level = lesson.Level;             // ✅ 難度
        this.Memo = lesson.Memo;             // ✅ 筆記
        this.Hashtags = lesson.Hashtags;

        // Set through the generated properties, so later changes raise change notifications for
        // bound views.
        this.IsLikedByCurrentUser = isLikedByCurrentUser;
        this.LikeCount = likeCount;

        this.IsCourse = this.LessonType == LessonType.Course;
        // Only course entries get a badge such as "📚5"; any other type leaves it null.
        ChildLessonCount = IsCourse
                ? $"📚{lesson.ChildLessonCount}"
                : null;

        // When a parent course is set, the Step-By-Step check uses the course's title instead of
        // the lesson's own.
        var lessonTitle = Lesson.LessonTitle;
        if (Lesson.Course != null)
            lessonTitle = Lesson.Course?.LessonTitle;// 如果有 Course，直接使用 Course 的標題


        // If the chosen title is null it does not match, and the other thumbnails are used.
        if (lessonTitle?.Contains("Step-By-Step", StringComparison.OrdinalIgnoreCase) == true)
        {
            ImageUrl = "https://media.lessons.example/images/SBS.jpg";
        }
        else if (!string.IsNullOrEmpty(VideoId))
        {
            // 如果有 VideoId，則顯示對應的 YouTube 縮圖
            ImageUrl = $"https://img.youtube.com/vi/{VideoId}/hqdefault.jpg";
        }
        else
        {
            // 否則使用預設的 RenraVel 圖片
            ImageUrl = "https://media.lessons.example/Images/default.jpg";
        }

    }

    /// <summary>
    /// Counts as double width only for characters from U+2E80 to U+9FFF; every other character
    /// counts as 1 during truncation.
    /// </summary>
    private static bool IsWideChar(char c)
    {
        // 涵蓋中日韓 + 標點 + 日文符號
        return (c >= 0x2E80 && c <= 0x9FFF);
    }

    /// <summary>
    /// Weighs each character as 1 up to U+00FF and 2 above; null or empty gives 0. For the default
    /// ellipsis "..." it gives 3.
    /// </summary>
    private static int GetDisplayWidth(string text)
    {
        if (string.IsNullOrEmpty(text)) return 0;

        int width = 0;
        foreach (var c in text)
        {
            width += c <= 0xFF ? 1 : 2;
        }
        return width;
    }

    /// <summary>
    /// Null or empty text comes back unchanged. Otherwise characters are copied while running width
    /// plus next character plus ellipsis stays within maxWidth, and the first that would overflow
    /// ends the copy with the ellipsis. With maxWidth 40, a 50-character ASCII title keeps 37
    /// characters plus "..." (width 40); a long CJK title stops at acc 36, keeping 18 characters
    /// plus "..." (width 39).
    /// </summary>
    private static string TruncateByDisplayWidth(string text, int maxWidth, string ellipsis = "...")
    {
        if (string.IsNullOrEmpty(text))
            return text;

        int ellipsisWidth = GetDisplayWidth(ellipsis); // 省略符號的顯示寬度
        int acc = 0;
        var sb = new System.Text.StringBuilder();

        foreach (var c in text)
        {
            int charWidth = IsWideChar(c) ? 2 : 1;

            // 如果再加上 "..." 會超過，就停
            if (acc + charWidth + ellipsisWidth > maxWidth)
            {
                sb.Append(ellipsis);
                break;
            }

            sb.Append(c);
            acc += charWidth;
        }

        return sb.ToString();
    }
}

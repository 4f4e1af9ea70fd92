/*
 * Builds the JSON text for lesson items sent to AI processing, keeping only each item's id and
 * target.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Zalrator.Domain.Entities;

namespace RenraVel.Helpers;

/// <summary>
/// 特別為Lesson用的Helper
/// </summary>
class LessonHelper
{
    #region AI處理
    /// <summary>
    /// 建立Lesson json
    /// </summary>
    /// <param name="items"></param>
    /// <returns></returns>
    public static string ConvertLessonItemsToJson(List<LessonItem> items)
    {
        // Default serializer options keep the property names LessonItemUid and Target as written.
        // The output is indented, and an empty list gives "[]".
        var obj = items.Select(i => new { i.LessonItemUid, i.Target });
        return JsonSerializer.Serialize(obj, new JsonSerializerOptions { WriteIndented = true });
    }


    #endregion
}

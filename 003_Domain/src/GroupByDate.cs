/*
 * Time buckets for grouping, growing from hour to year, each carrying a Display name for labels.
 */
using System.ComponentModel.DataAnnotations;

/// <summary>依時間分組</summary>
public enum GroupByDate
{
    [Display(Name = "[時間]")]
    None = 0,
    [Display(Name = "按時")]
    ByHour = 1,
    [Display(Name = "按日")]
    ByDay = 2,
    [Display(Name = "按週")]
    ByWeek = 3,
    [Display(Name = "按月")]
    ByMonth = 4,
    [Display(Name = "按年")]
    ByYear = 5,
}

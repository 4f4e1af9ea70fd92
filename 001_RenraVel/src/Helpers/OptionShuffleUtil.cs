/*
 * Helpers for randomizing quiz options. They shuffle a list, renumber options and locate the
 * correct one, move the correct option to a chosen slot, and pick a least-used slot index at
 * random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalrator.Domain.Entities;

namespace RenraVel.Helpers;

public static class OptionShuffleUtil
{
    // === 公共接口 ===
    public static void ShuffleInPlace<T>(this IList<T> list, Random? rng = null)
    {
        rng ??= Random.Shared;
        // This is a Fisher–Yates shuffle: each position swaps with a random index at or below it,
        // and Random.Shared is used when no rng is given.
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = rng.Next(i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }

    // 重新编号并返回正确项索引
    public static int ReindexOptionsAndGetCorrect(List<QuizOption> options)
    {
        for (int i = 0; i < options.Count; i++) options[i].Index = i;
        // This returns -1 when no option is correct, and the first index when several are.
        return options.FindIndex(o => o.IsCorrect);
    }

    // 把正确项移到指定位置
    public static void EnsureCorrectAtIndex(List<QuizOption> options, int currentCorrect, int targetIndex)
    {
        // Only the two entries are swapped; their Index values stay as they were until options are
        // renumbered again.
        if (currentCorrect == targetIndex) return;
        (options[currentCorrect], options[targetIndex]) = (options[targetIndex], options[currentCorrect]);
    }

    // 统一负载均衡：返回“当前最少使用”的候选索引之一
    public static int PickLeastUsedIndex(int[] counts)
    {
        // An empty counts array makes Min throw. For counts [2,1,1] the candidates are 1 and 2,
        // and one of them is picked at random.
        int min = counts.Min();
        var candidates = Enumerable.Range(0, counts.Length)
                                   .Where(i => counts[i] == min)
                                   .ToList();
        return candidates[Random.Shared.Next(candidates.Count)];
    }
}

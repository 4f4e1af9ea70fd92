/*
 * Computes one review's result: from the current stability, difficulty, last review time and a
 * grade, Review returns new stability, new difficulty and the next due time. If any of these
 * inputs is missing, starting values chosen by grade are used. Otherwise retrievability from the
 * elapsed days and the grade feed the lapse or recall formula, and NextIntervalDays turns the new
 * stability into days at RequestRetention.
 */
using System;

namespace RenraVel.Services;

public sealed class Fsrs45
{
    /// <summary>
    /// At 0.90 the interval equals the stability in days, because 0.9^-2 - 1 = 19/81, which is
    /// FACTOR.
    /// </summary>
    public double RequestRetention { get; set; } = 0.90;
    private const double DECAY = -0.5;
    private const double FACTOR = 19.0 / 81.0;

    private static readonly double[] W = new[]
    {
        0.4872, 1.4003, 3.7145, 13.8206,
        5.1618, 1.2298, 0.8975, 0.031,
        1.6474, 0.1367, 1.0461, 2.1072,
        0.0793, 0.3246, 1.587, 0.2272, 2.8755
    };

    public (double newS, double newD, DateTime dueAt) Review(
        DateTime now,
        DateTime? lastReviewAt,
        double? S,
        double? D,
        FsrsGrade grade)
    {
        // 初評：當 S/D 為空時，依評分給預設起始值 S0/D0
        if (S is null || D is null || lastReviewAt is null)
        {
            // One missing value is enough to discard the rest, so the elapsed time is ignored on
            // this path.
            double s0 = InitialStability(grade);
            double d0 = InitialDifficulty(grade);
            double interval = NextIntervalDays(s0, RequestRetention);
            return (s0, d0, now.AddDays(interval));
        }
        // 後端的 SrsState.Stability / Difficulty，在前端被寫壞，
        // 型別雖然是 double?，但實際值有可能是 NaN。
        // 一旦 S 或 D 是 NaN，就會導致：
        //   S = NaN
        //   tDays / S = NaN
        //   dueAt = NaN
        //   invalid scheduled_due
        // 所以這裡要先把「有問題的 S/D」轉換成穩定值，
        // 讓 FSRS 後端永遠吃到可用的數字。
        if (!S.HasValue || double.IsNaN(S.Value) || double.IsInfinity(S.Value) || S.Value <= 0)
        {
            S = 0.1; // 最低穩定度，讓間隔從極短開始
        }

        if (!D.HasValue || double.IsNaN(D.Value) || double.IsInfinity(D.Value) || D.Value <= 0 || D.Value > 10)
        {
            D = 5.0; // 預設難度，中間值即可
        }




        // 既有路徑
        var elapsedDays = Math.Max(0.0, (now - lastReviewAt.Value).TotalDays);
        // Elapsed days are floored at zero, so a clock earlier than the last review gives R = 1.
        // When elapsed equals S, R = (100/81)^-0.5 = 0.9.
        var R = Retrievability(elapsedDays, S.Value);
        double newS = (grade == FsrsGrade.Again)
            ? PostLapseStability(D.Value, S.Value, R)
            : RecallStability(D.Value, S.Value, R, grade);

        double newD = UpdateDifficulty(D.Value, grade);
        double itvl = NextIntervalDays(newS, RequestRetention);
        return (newS, newD, now.AddDays(itvl));
    }

    /// <summary>
    /// The grade's integer value minus one is the index, so values 1 to 4 read W[0] to W[3]. Any
    /// other value throws IndexOutOfRangeException.
    /// </summary>
    private static double InitialStability(FsrsGrade g)
        => W[((int)g) - 1];

    private static double InitialDifficulty(FsrsGrade g)
        => W[4] - (((int)g) - 3) * W[5];

    private static double Retrievability(double tDays, double S)
        => Math.Pow(1.0 + FACTOR * (tDays / Math.Max(S, 1e-6)), DECAY);

    private static double RecallStability(double D, double S, double R, FsrsGrade g)
    {
        // The factor exp(W[10]*(1-R)) - 1 is zero at R = 1, so reviewing with no time elapsed
        // leaves S unchanged.
        double SInc = Math.Exp(W[8]) * (11 - D) * Math.Pow(S, -W[9]) * (Math.Exp(W[10] * (1 - R)) - 1);
        if (g == FsrsGrade.Hard) SInc *= W[15];
        if (g == FsrsGrade.Easy) SInc *= W[16];
        return S * (SInc + 1.0);
    }

    private static double PostLapseStability(double D, double S, double R)
        => W[11] * Math.Pow(D, -W[12]) * (Math.Pow(S + 1.0, W[13]) - 1.0) * Math.Exp(W[14] * (1 - R));

    private static double UpdateDifficulty(double D, FsrsGrade g)
    {
        double d1 = D - W[6] * (((int)g) - 3);
        // Moves the stepped difficulty a W[7] share back toward W[4], then clamps it to 1..10. For
        // example, D = 5 with grade value 1 gives d1 = 6.795 and a result of about 6.744.
        return Math.Clamp(W[7] * W[4] + (1 - W[7]) * d1, 1.0, 10.0);
    }

    private static double NextIntervalDays(double S, double r)
        => Math.Max(0.001, (S / FACTOR) * (Math.Pow(r, (1.0 / DECAY)) - 1.0));
}

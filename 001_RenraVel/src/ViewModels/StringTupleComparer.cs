/*
 * Compares pairs of strings for equality using a separate comparer for each element; Ordinal
 * compares both by code unit, and the hash combines both element hashes so equal pairs hash alike.
 */
namespace RenraVel.ViewModels;

public sealed class StringTupleComparer : IEqualityComparer<(string A, string B)>
{
    public static readonly StringTupleComparer Ordinal = new(StringComparer.Ordinal, StringComparer.Ordinal);
    private readonly StringComparer _a;
    private readonly StringComparer _b;
    public StringTupleComparer(StringComparer a, StringComparer b) { _a = a; _b = b; }

    public bool Equals((string, string) x, (string, string) y)
        => _a.Equals(x.Item1, y.Item1) && _b.Equals(x.Item2, y.Item2);

    public int GetHashCode((string, string) obj)
        => HashCode.Combine(_a.GetHashCode(obj.Item1), _b.GetHashCode(obj.Item2));
}

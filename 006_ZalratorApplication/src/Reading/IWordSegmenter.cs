using Zalrator.Contracts.Shared;

namespace Zalrator.Application.Reading;

/// <summary>
/// Offsets are character indexes into text; ranges are half-open [start,end).
/// </summary>
public interface IWordSegmenter
{
    /// <summary>
    /// Tokenize text with metadata (span includes trailing/leading whitespace if any by impl).
    /// </summary>
    IReadOnlyList<SegmentToken> Tokenize( string langTarget, string text, SegmentOptions? options = null );

    /// <summary>
    /// Given a caret index, resolve the token that contains it and return highlight selection range.
    /// </summary>
    SegmentSelection ResolveAt( string langTarget, string text, int caretIndex, SegmentOptions? options = null );

    /// <summary>
    /// Given a range [start,end), resolve the merged selection snapped to words.
    /// </summary>
    SegmentSelection ResolveRange( string langTarget, string text, int start, int end, SegmentOptions? options = null );
}

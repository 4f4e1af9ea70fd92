namespace RenraVel.Services
{
    /// <summary>
    /// Builds a new-style quiz for a learning book using Grammar DB only.
    /// - Selects up to N due grammar groups (SRS 'untracked' excluded)
    /// - Selects up to M unseen groups ordered by topic/unit/level/sort order
    /// - Auto-publishes missing questions from groups and/or examples
    /// - Creates QuizSession + maps questions
    /// </summary>
    public interface IGrammarBookReviewService
    {
        /// <summary>
        /// maxDue caps the due groups and maxUnseenGroups caps the unseen ones; returns the id of
        /// the created quiz session.
        /// </summary>
        Task<string> BuildForBookAsync(
            string userId,
            string learningBookUid,
            int maxDue,
            int maxUnseenGroups,
            CancellationToken ct = default);
    }
}

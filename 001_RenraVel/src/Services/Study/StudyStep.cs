/*
 * A step's kind plus the session or book UID its page needs.
 */
namespace RenraVel.Services.Study;

public record StudyStep(StudyStepKind Kind,
                        string? SessionUid = null,
                        string? LearningBookUid = null);

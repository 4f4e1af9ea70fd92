/*
 * Contract for moving the study flow to a given StudyStep, asynchronously and cancellably.
 */
using RenraVel.Services.Study;

public interface IStudyNavigator
{
    Task GoToAsync(StudyStep step, CancellationToken ct = default);

}

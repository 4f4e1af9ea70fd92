/*
 * Contract for reading, adding and deleting lesson artifacts by Guid, or listing them per lesson
 * item and artifact type.
 */
using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    public interface ILessonArtifactService
    {
        Task<LessonArtifact?> GetAsync(Guid artifactId);
        Task<List<LessonArtifact>> GetByLessonItemAsync(string lessonItemUid, LessonArtifactType type);
        Task AddAsync(LessonArtifact artifact);
        Task DeleteAsync(Guid artifactId);
    }
}

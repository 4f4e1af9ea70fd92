/*
 * Async storage contract for LessonArtifact records. Single records are added, fetched or deleted
 * by Guid, and a lesson item's artifacts are listed filtered by artifact type. A missing artifact
 * comes back as null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalrator.Domain.Entities;

namespace RenraVel.Repositories
{
    public interface ILessonArtifactRepository
    {
        Task AddAsync(LessonArtifact artifact);
        Task<LessonArtifact?> GetAsync(Guid artifactId);
        Task<List<LessonArtifact>> GetByLessonItemAsync(string lessonItemUid, LessonArtifactType type);
        Task DeleteAsync(Guid artifactId);
    }
}

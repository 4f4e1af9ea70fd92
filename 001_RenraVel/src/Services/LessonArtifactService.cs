/*
 * Passes lesson artifact lookups, additions and deletions straight to the repository, with no
 * logic of its own. Artifacts are fetched singly by Guid or listed per lesson item and artifact
 * type.
 */
using Zalrator.Domain.Entities;
using RenraVel.Repositories;

namespace RenraVel.Services
{
    /// <summary>
    /// 自訂資料服務
    /// </summary>
    public class LessonArtifactService : ILessonArtifactService
    {
        private readonly ILessonArtifactRepository _repo;

        public LessonArtifactService(ILessonArtifactRepository repo)
        {
            _repo = repo;
        }

        public Task<LessonArtifact> GetAsync(Guid artifactId)
            => _repo.GetAsync(artifactId);

        public Task<List<LessonArtifact>> GetByLessonItemAsync(string lessonItemUid, LessonArtifactType type)
            => _repo.GetByLessonItemAsync(lessonItemUid, type);

        public Task AddAsync(LessonArtifact artifact)
            => _repo.AddAsync(artifact);

        public Task DeleteAsync(Guid artifactId)
            => _repo.DeleteAsync(artifactId);
    }
}

/*
 * Stores and queries lesson artifacts through the local EF Core context; each write method saves
 * at once, so every add or delete is its own SaveChanges call.
 */
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RenraVel.Repositories
{
    public class LessonArtifactRepository : ILessonArtifactRepository
    {
        private readonly LocalDbContext _db;

        public LessonArtifactRepository(LocalDbContext db)
        {
            _db = db;
        }

        public async Task AddAsync(LessonArtifact artifact)
        {
            _db.LessonArtifacts.Add(artifact);
            await _db.SaveChangesAsync();
        }

        public async Task<LessonArtifact> GetAsync(Guid artifactId)
        {
            // FindAsync looks up the primary key, checking entities the context already tracks
            // first, and yields null when nothing matches.
            return await _db.LessonArtifacts.FindAsync(artifactId);
        }

        public async Task<List<LessonArtifact>> GetByLessonItemAsync(string lessonItemUid, LessonArtifactType type)
        {
            // Both the item uid and the type must match; no match gives an empty list.
            return await _db.LessonArtifacts
                .Where(a => a.LessonItemUid == lessonItemUid && a.Type == type)
                .ToListAsync();
        }

        public async Task DeleteAsync(Guid artifactId)
        {
            var artifact = await _db.LessonArtifacts.FindAsync(artifactId);
            // Deleting an unknown id is a silent no-op.
            if (artifact != null)
            {
                _db.LessonArtifacts.Remove(artifact);
                await _db.SaveChangesAsync();
            }
        }
    }
}

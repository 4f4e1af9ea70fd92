/*
 * Models a tree of playlists: ParentId links each playlist to its parent, SubPlaylists holds its
 * children and AudioFiles the tracks in it. A null ParentId marks a top-level playlist, and both
 * collections start empty instead of null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("playlist")]
    public class Playlist
    {
        [Key]
        public int Id { get; set; }

        [StringLength(200)]
        public string Name { get; set; } = null!;

        public int? ParentId { get; set; }

        [ForeignKey(nameof(ParentId))]
        public Playlist? Parent { get; set; }

        public ICollection<Playlist> SubPlaylists { get; set; } = new List<Playlist>();

        public ICollection<AudioFileItem> AudioFiles { get; set; } = new List<AudioFileItem>();
    }
}

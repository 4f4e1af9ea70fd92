/*
 * Maps one row of the audio_file_item table. The row holds an audio file's name, path, duration
 * and creation time, and belongs to one Playlist through PlaylistId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("audio_file_item")]
    public class AudioFileItem
    {
        [Key]
        public int Id { get; set; }

        [Required, StringLength(100)]
        public string Name { get; set; } = null!;

        [Required, StringLength(200)]
        public string FilePath { get; set; } = null!;

        public TimeSpan Duration { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// This is the foreign key for the Playlist navigation below. It is not nullable, so every
        /// audio item must belong to a playlist.
        /// </summary>
        public int PlaylistId { get; set; }

        /// <summary>
        /// Starts as null!. It is filled only when it is loaded or assigned.
        /// </summary>
        [ForeignKey(nameof(PlaylistId))]
        public Playlist Playlist { get; set; } = null!;
    }
}

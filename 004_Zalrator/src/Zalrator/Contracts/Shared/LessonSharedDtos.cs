/*
 * Shared data records for lessons: a lesson item with its target and native text, a translation of
 * one source field, and a link between a user and a lesson; all are records, so equality compares
 * field values.
 */
using System;
using Zalrator.Domain.Entities;

namespace Zalrator.Contracts.Shared
{
	public record LessonItemDto
	{
		public string LessonItemUid { get; init; } = string.Empty;
		public string LessonUid { get; init; } = string.Empty;
		public LessonItemType ItemType { get; init; } = LessonItemType.None;
		public int OrderNo { get; init; }
		/// <summary>
		/// Computed on each read from TargetChunks by removing every full-width slash, so "ab／cd"
		/// becomes "abcd"; it has no setter and is not stored.
		/// </summary>
		public string Target
		{
			get { return this.TargetChunks.Replace("／", ""); }
		}
		public string TargetChunks { get; init; } = string.Empty;
		public string Native { get; init; } = string.Empty;
		/// <summary>
		/// Unlike the other properties this has a setter, so it can be changed after the record is
		/// created.
		/// </summary>
		public string NativeChunks { get; set; } = string.Empty;
		public string Lemma { get; init; } = string.Empty;
		public string Speaker { get; init; } = string.Empty;
		public string OwnerId { get; init; } = string.Empty;
		public string Timeline { get; init; } = string.Empty;
		public string SentenceItemUid { get; init; } = string.Empty;
		public string SourceTable { get; init; } = string.Empty;
		public string SourceId { get; init; } = string.Empty;
		public string CreatedBy { get; init; } = string.Empty;
		public string UpdatedBy { get; init; } = string.Empty;
	}
	public record TranslationDto(string TranslationUid, string SourceLang, string TransLang,
								string LessonUid, string SourceTable, string SourceField, string SourceUid,
								string TranslationText, string NativeVoice, string Vendor, string Model,
								DateTime UpdatedAt, bool IsToDelete);

	public record UserLessonLinkDto(string LinkUid, string UserId, string LessonUid, bool IsDelete);
}

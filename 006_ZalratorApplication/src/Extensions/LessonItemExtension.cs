/*
 * Maps lesson items, translations and per-user overrides between database entities and transfer
 * DTOs, and lays a user's saved overrides over lesson data. Both ApplyOverridesAsync overloads
 * read the user's rows for the given item uids from three override tables: target chunks, native
 * chunks and legacy native text. One overload writes the values into entities in place; the other
 * returns new override records. The ToDto and ToClass pairs copy fields one to one, and the
 * ToImportDto and ToUploadTransDto helpers bundle converted lists into a LessonAddItemsDto.
 * OverrideFactories builds the three override kinds and stamps each one through a shared clock
 * delegate.
 */
using Zalrator.Contracts.Extensions;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace Zalrator.Application.Extensions
{
    public static class LessonItemExtension
    {
        /// <summary>
        /// Changes the given entities in place and returns nothing. The items sequence is
        /// enumerated twice, once for the uids and once for the loop. A lazily built sequence
        /// therefore runs twice and must yield the same objects each time, or the assignments land
        /// on objects the caller never sees.
        /// </summary>
        public static async Task ApplyOverridesAsync(
            this IEnumerable<LessonItem> items,
            RemoteDbContext db,
            string userId,
            CancellationToken ct = default)
        {
            // EF Core turns the Contains call on this list into a membership test in the SQL
            // query. An empty input gives empty result lists, and nothing changes.
            var itemUids = items.Select(i => i.LessonItemUid).ToList();

            var targetOverrides = await db.UserTargetChunksOverrides
                .Where(o => itemUids.Contains(o.LessonItemUid) && o.UserId == userId)
                .ToListAsync(ct);

            var nativeOverrides = await db.UserNativeChunksOverrides
                .Where(o => itemUids.Contains(o.LessonItemUid) && o.UserId == userId)
                .ToListAsync(ct);

            var nativeLegacyOverrides = await db.UserNativeOverrides
                .Where(o => itemUids.Contains(o.LessonItemUid) && o.UserId == userId)
                .ToListAsync(ct);

            foreach (var item in items)
            {
                // FirstOrDefault does a linear search for each item, so the work is items times
                // overrides. The queries have no OrderBy, so if one user has several rows for an
                // item, the one picked depends on the database's return order. Items with no
                // override keep their stored values.
                var t = targetOverrides.FirstOrDefault(o => o.LessonItemUid == item.LessonItemUid);
                if (t != null)
                {
                    item.TargetChunks = t.TargetChunks;
                }

                // A native chunk override and a legacy native override for the same item are
                // applied independently. One item can receive both.
                var n = nativeOverrides.FirstOrDefault(o => o.LessonItemUid == item.LessonItemUid);
                if (n != null)
                {
                    item.NativeChunks = n.NativeChunks;
                }

                var c = nativeLegacyOverrides.FirstOrDefault(o => o.LessonItemUid == item.LessonItemUid);
                if (c != null)
                {
                    // The legacy Native text is written into Native, leaving NativeChunks as set
                    // by the chunk override.
                    item.Native = c.Native;
                }
            }
        }

        /// <summary>
        /// Timeline is never null in the DTO: a null becomes an empty string, so consumers can read
        /// it without a null check.
        /// </summary>
        public static LessonItemDto ToDto(this LessonItem item)
        {
            return new LessonItemDto
            {
                LessonItemUid = item.LessonItemUid,
                LessonUid = item.LessonUid,
                ItemType = item.ItemType,
                OrderNo = item.OrderNo,
                TargetChunks = item.TargetChunks,
                NativeChunks = item.NativeChunks,
                Native = item.Native,
                Lemma = item.Lemma,
                Speaker = item.Speaker,
                OwnerId = item.OwnerId,

                Timeline = item.Timeline ?? "",
                SentenceItemUid = item.SentenceItemUid,
                SourceTable = item.SourceTable,
                SourceId = item.SourceId
            };
        }

        /// <summary>
        /// Unlike ToDto, this mapping assigns no Lemma. After a round trip through the DTO, Lemma
        /// holds whatever the LessonItem initializer gives it.
        /// </summary>
        public static LessonItem ToClass(this LessonItemDto dto)
        {
            return new LessonItem
            {
                LessonItemUid = dto.LessonItemUid,
                LessonUid = dto.LessonUid,
                ItemType = dto.ItemType,
                OrderNo = dto.OrderNo,
                TargetChunks = dto.TargetChunks,
                Native = dto.Native,
                NativeChunks = dto.NativeChunks,
                Speaker = dto.Speaker,
                OwnerId = dto.OwnerId,

                Timeline = dto.Timeline ?? "",
                SentenceItemUid = dto.SentenceItemUid,
                SourceTable = dto.SourceTable,
                SourceId = dto.SourceId
            };
        }

        /// <summary>
        /// TranslationDto is built positionally, so the argument order must match its constructor
        /// parameters exactly. Reordering two string fields here would compile but swap their
        /// values.
        /// </summary>
        public static TranslationDto ToDto(this Translation item)
        {
            return new TranslationDto
            (
                item.TranslationUid,
                item.SourceLang,
                item.TransLang,
                item.LessonUid,
                item.SourceTable,
                item.SourceField,
                item.SourceUid,
                item.TranslationText,
                item.NativeVoice,
                item.Vendor,
                item.Model,
                item.UpdatedAt,
                item.IsToDelete
            );
        }

        /// <summary>
        /// UpdatedAt and IsToDelete are not assigned, so the returned entity keeps its own defaults
        /// for those two fields rather than the DTO's values.
        /// </summary>
        public static Translation ToClass(this TranslationDto dto)
        {
            return new Translation
            {
                TranslationUid = dto.TranslationUid,
                SourceLang = dto.SourceLang,
                TransLang = dto.TransLang,
                LessonUid = dto.LessonUid,
                SourceTable = dto.SourceTable,
                SourceField = dto.SourceField,
                SourceUid = dto.SourceUid,
                TranslationText = dto.TranslationText,
                NativeVoice = dto.NativeVoice,
                Vendor = dto.Vendor,
                Model = dto.Model,
            };
        }

        /// <summary>
        /// Packs a lesson with its items, translations and link into one upload. A null list
        /// becomes an empty one; a null link stays null.
        /// </summary>
        public static LessonAddItemsDto ToImportDto(Lesson lesson, List<LessonItem>? items, List<Translation>? translations, UserLessonLink? link)
            => new LessonAddItemsDto
            {
                Lesson = lesson.ToDto(),
                Link = link?.ToDto(),
                Items = items?.Select(i => i.ToDto()).ToList() ?? [],
                Translations = translations?.Select(t => t.ToDto()).ToList() ?? []
            };

        /// <summary>
        /// Upload for items added to an existing lesson, with the words and word forms they
        /// brought; the lesson is named only by its uid.
        /// </summary>
        public static LessonAddItemsDto ToImportDto(string lessonUid, List<LessonItem>? items, List<Translation>? translations, List<Word>? newWords, List<WordForm>? newWordForms)
            => new LessonAddItemsDto
            {
                Lesson = new LessonDto { LessonUid = lessonUid },
                Items = items?.Select(i => i.ToDto()).ToList() ?? [],
                Translations = translations?.Select(t => t.ToDto()).ToList() ?? [],
                Words = newWords?.Select(w => w.ToDto()).ToList() ?? [],
                WordForms = newWordForms?.Select(f => f.ToDto()).ToList() ?? []
            };

        /// <summary>
        /// Upload of translations alone for a lesson named only by its uid.
        /// </summary>
        public static LessonAddItemsDto ToUploadTransDto(string lessonUid, List<Translation>? translations)
            => new LessonAddItemsDto
            {
                Lesson = new LessonDto { LessonUid = lessonUid },
                Translations = translations?.Select(t => t.ToDto()).ToList() ?? []
            };

        /// <summary>
        /// Expands a flat tuple into an OverridesDto holding one override record of each kind. Each
        /// factory call reads the clock on its own, so the three UpdatedAt values can differ by a
        /// few ticks. A null text in any entry becomes an empty string.
        /// </summary>
        public static OverridesDto ToDto(this (bool Exists, string UserId, string LessonUid, string LessonItemUid, string LangNative, string TargetChunks, string Native, string NativeChunks) x)
        {
            var (exists, userId, lessonUid, lessonItemUid, langNative, targetChunks, native, nativeChunks) = x;

            // Target / NativeChunks / Native(레거시) 3건을 DTO로 표준화
            var targetDto = OverrideFactories.CreateTargetChunks(userId, lessonUid, lessonItemUid, targetChunks);
            // The legacy Native entry carries langNative like the chunk entry, while the target
            // entry always has a null Lang.
            var nativeDto = OverrideFactories.CreateNative(userId, lessonUid, lessonItemUid, langNative, native);
            var chunksDto = OverrideFactories.CreateNativeChunks(userId, lessonUid, lessonItemUid, langNative, nativeChunks);

            return new OverridesDto(
                IsOverride: exists,
                UserId: userId,
                LessonUid: lessonUid,
                ItemUid: lessonItemUid,
                langNative,
                TargetChunks: targetDto,
                Native: nativeDto,
                NativeChunks: chunksDto
            );
        }

        /// <summary>
        /// Unlike the entity overload, this returns a new list with the same length and order as
        /// the input. Each record whose kind has a stored row is replaced by a copy made with the
        /// with expression. Only Text and UpdatedAt are taken from the database; UserId, Lang,
        /// IsDeleted and the other fields come from the input record.
        /// </summary>
        public static async Task<List<OverrideDto>> ApplyOverridesAsync(
            this IEnumerable<OverrideDto> items,
            RemoteDbContext db,
            string userId,
            string? lessonUid, // 사용하지 않음
            CancellationToken ct = default)

        {
            // 0) 입력에서 필요한 식별자 수집
            var itemUids = items.Select(i => i.ItemUid).ToList();

            // 1) 오버라이드 일괄 조회
            //    ItemUid, 텍스트, 최신성(UpdatedAt)만 가져옴
            var targetQ = db.UserTargetChunksOverrides
                .Where(o => itemUids.Contains(o.LessonItemUid) && o.UserId == userId)
                .Select(o => new { o.LessonItemUid, o.TargetChunks, o.UpdatedAt });

            var nativeChunksQ = db.UserNativeChunksOverrides
                .Where(o => itemUids.Contains(o.LessonItemUid) && o.UserId == userId)
                .Select(o => new { o.LessonItemUid, o.NativeChunks, o.UpdatedAt });

            var nativeQ = db.UserNativeOverrides
                .Where(o => itemUids.Contains(o.LessonItemUid) && o.UserId == userId)
                .Select(o => new { o.LessonItemUid, o.Native, o.UpdatedAt });

            // The three queries are awaited one after another because a single DbContext does not
            // allow concurrent operations.
            var targetList = await targetQ.ToListAsync(ct);
            var nativeChunksList = await nativeChunksQ.ToListAsync(ct);
            var nativeList = await nativeQ.ToListAsync(ct);

            // ToDictionary throws an ArgumentException if the user has two rows with the same
            // LessonItemUid in one table. The entity overload above would instead quietly take the
            // first row.
            var targetDict = targetList.ToDictionary(x => x.LessonItemUid, x => (x.TargetChunks, x.UpdatedAt));
            var nativeChunksDict = nativeChunksList.ToDictionary(x => x.LessonItemUid, x => (x.NativeChunks, x.UpdatedAt));
            var nativeDict = nativeList.ToDictionary(x => x.LessonItemUid, x => (x.Native, x.UpdatedAt));


            // 2) 오버라이드 병합 (TargetChunks, NativeChunks, Native)
            var result = new List<OverrideDto>();
            foreach (var dto in items)
            {
                // The input record is the default result, so a record with no matching override
                // row passes through unchanged.
                var item = dto;
                // Records of any kind other than these three match no case and are added
                // unchanged.
                switch (dto.Type)
                {
                    case OverrideKind.TargetChunks:
                        // Example: an input record of kind TargetChunks for item uid A, when the
                        // table holds a row for A with text X. The result is a copy with Text X
                        // and that row's UpdatedAt, and the input's Lang and IsDeleted are kept.
                        if (targetDict.TryGetValue(dto.ItemUid, out var t1))
                            item = dto with { Text = t1.TargetChunks, UpdatedAt = t1.UpdatedAt };
                        break;

                    case OverrideKind.NativeChunks:
                        if (nativeChunksDict.TryGetValue(dto.ItemUid, out var t3))
                            item = dto with { Text = t3.NativeChunks, UpdatedAt = t3.UpdatedAt };
                        break;

                    case OverrideKind.Native:
                        if (nativeDict.TryGetValue(dto.ItemUid, out var t2))
                            item = dto with { Text = t2.Native, UpdatedAt = t2.UpdatedAt };
                        break;
                }

                // Each input record yields exactly one output record, so callers can pair the
                // results with the inputs by index.
                result.Add(item);
            }

            return result;

        }
        /// <summary>
        /// Central builders for override records, so each kind always gets its matching
        /// OverrideKind and the same null-to-empty handling of text.
        /// </summary>
        public static class OverrideFactories
        {
            /// <summary>
            /// This is a public, writable static field. Assigning another delegate changes the
            /// UpdatedAt of every record these factories build from then on, across all callers. By
            /// default it uses UTC time.
            /// </summary>
            public static Func<DateTimeOffset> Now = () => DateTimeOffset.UtcNow;

            /// <summary>
            /// Target chunk records always carry a null Lang, whatever the caller knows about the
            /// native language. A null text is stored as an empty string.
            /// </summary>
            public static OverrideDto CreateTargetChunks(string userId, string lessonUid, string itemUid, string? text, bool isDeleted = false)
                => new(
                    Type: OverrideKind.TargetChunks,
                    UserId: userId,
                    LessonUid: lessonUid,
                    ItemUid: itemUid,
                    Text: text ?? string.Empty,
                    Lang: null,
                    IsDeleted: isDeleted,
                    UpdatedAt: Now());

            /// <summary>
            /// Same shape as CreateNativeChunks, except for the kind. The legacy native text and
            /// the chunked native text differ only in Type.
            /// </summary>
            public static OverrideDto CreateNative(string userId, string lessonUid, string itemUid, string? langNative, string? text, bool isDeleted = false)
                => new(
                    Type: OverrideKind.Native,
                    UserId: userId,
                    LessonUid: lessonUid,
                    ItemUid: itemUid,
                    Text: text ?? string.Empty,
                    Lang: langNative,
                    IsDeleted: isDeleted,
                    UpdatedAt: Now());

            public static OverrideDto CreateNativeChunks(string userId, string lessonUid, string itemUid, string? langNative, string? text, bool isDeleted = false)
                => new(
                    Type: OverrideKind.NativeChunks,
                    UserId: userId,
                    LessonUid: lessonUid,
                    ItemUid: itemUid,
                    Text: text ?? string.Empty,
                    Lang: langNative,
                    IsDeleted: isDeleted,
                    UpdatedAt: Now());
        }

    }
}

/*
 * Maps the app's domain and sync entities onto a local SQLite store through Entity Framework Core.
 * OnConfiguring falls back to a fixed database file only when the options passed to the
 * constructor do not already configure a provider. OnModelCreating runs the base setup and then
 * sets the NOCASE collation on every string property the model holds at that point. It then
 * applies per-entity keys, indexes, relationships, delete behaviours, shadow row-version tokens
 * and soft-delete filters. Since the collation pass runs before the per-entity calls, any string
 * property added by a later call would not get NOCASE.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Sqlite;
using Zalrator.Identity;
using Zalrator.Domain.Entities;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using EFCore.NamingConventions;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Zalrator.Data
{
    /// <summary>
    /// The options arrive through the primary constructor, so a host that registers the context
    /// with a configured provider bypasses the SQLite fallback below.
    /// </summary>
    public class LocalDbContext(DbContextOptions<LocalDbContext> options) : DbContext(options)
    {
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Options that already name a provider win, and nothing here overrides them.
            if (optionsBuilder.IsConfigured)
                return;

            // The relative path resolves against the process's current working directory, so the
            // same build opens a different file when launched from another folder.
            var localDbPath = Path.GetFullPath("../ECKODB.db3");

            // Migrations for this provider are looked up in a separate assembly rather than in the
            // one holding this context.
            optionsBuilder.UseSqlite($"Data Source={localDbPath}",
                x => x.MigrationsAssembly("Zalrator.Migrations.Sqlite"));
        }

        public DbSet<SyncState> SyncStates { get; set; }
        public DbSet<Friend> Friends { get; set; }
        public DbSet<FriendLink> FriendLinks { get; set; }
        public DbSet<AiDirectUsageLog> AiDirectUsageLogs { get; set; }
        public DbSet<UserLanguage> UserLanguages { get; set; }
        public DbSet<UserNote> UserNotes { get; set; }
        public DbSet<Lesson> Lessons { get; set; }
        public DbSet<LessonItem> LessonItems { get; set; }
        public DbSet<WordLexeme> WordLexemes { get; set; }
        public DbSet<Word> Words { get; set; }
        public DbSet<WordForm> WordForms { get; set; }
        public DbSet<WordPhrase> Phrases { get; set; }
        public DbSet<WordSentence> WordSentences { get; set; }
        public DbSet<Translation> Translations { get; set; }
        public DbSet<TranslatedTextCache> TranslatedTextCaches { get; set; }
        public DbSet<FlashcardHistory> FlashcardHistories { get; set; }

        public DbSet<AudioFileItem> AudioFiles { get; set; }
        public DbSet<Playlist> Playlists { get; set; }
        public DbSet<Category> Categories { get; set; }
        public DbSet<Role> Roles { get; set; }

        public DbSet<GrammarTopic> GrammarTopics { get; set; }
        public DbSet<GrammarUnit> GrammarUnits { get; set; }

        // --- A nyelvtani moduljának DbSet-jei ---
        public DbSet<GrammarSet> GrammarSets { get; set; }
        public DbSet<GrammarGroupRow> GrammarGroups { get; set; }
        public DbSet<GrammarExampleRow> GrammarExamples { get; set; }

        public DbSet<LessonArtifact> LessonArtifacts { get; set; }

        public DbSet<LearningBook> LearningBooks { get; set; }
        public DbSet<LearningItem> LearningItems { get; set; }

        // kvízek 
        public DbSet<QuizSession> QuizSessions { get; set; }
        public DbSet<QuizQuestion> QuizQuestions { get; set; }
        public DbSet<QuizOption> QuizOptions { get; set; }
        public DbSet<QuizAttempt> QuizAttempts { get; set; }

        // iskolás SRS modul DbSet-jei
        public DbSet<SrsSetting> SrsSettings { get; set; }
        public DbSet<SrsState> SrsStates { get; set; }
        public DbSet<LexemeGrade> LexemeGrades { get; set; }
        public DbSet<LessonItemLexeme> LessonItemLexemes { get; set; }

        // A “Mentett jelentés” lokális tára a publikus tartalomhoz (hibrid szinkron)
        public DbSet<SavedSenseLocal> SavedSenseLocals { get; set; }

        // Több lecke ugyanazon a kategórián belül
        public DbSet<UserLessonLink> UserLessonLinks { get; set; }

        // Multi-folder: mappák és lecke–mappa hozzárendelés
        public DbSet<UserLessonFolder> UserLessonFolders { get; set; }

        public DbSet<UserTargetChunksOverride> UserTargetChunksOverrides { get; set; }
        public DbSet<UserNativeChunksOverride> UserNativeChunksOverrides { get; set; }
        /// <summary>
        /// This set has no setter, so the context never assigns it, and each read returns
        /// base.Set&lt;UserNativeOverride&gt;().
        /// </summary>
        public DbSet<UserNativeOverride> UserNativeOverrides => base.Set<UserNativeOverride>();
        public DbSet<LessonShare> LessonShares { get; set; }

        public DbSet<SyncQueue> SyncQueues { get; set; }

        // ------------ publisher ------------
        public DbSet<Publisher> Publishers { get; set; } = null!;
        /// <summary>
        /// The null! initialisers only silence nullable warnings, because the context assigns DbSet
        /// properties that have public setters when it is constructed.
        /// </summary>
        public DbSet<LessonAccess> LessonAccesses { get; set; } = null!;
        public DbSet<PublisherMember> PublisherMembers { get; set; } = null!;

        protected override void OnModelCreating(ModelBuilder b)
        {
            // The base call comes first, and the collation loop after it covers only properties
            // already in the model. Because SQLite NOCASE folds only ASCII letters, "Apple" and
            // "apple" compare equal but "É" and "é" do not, and every unique string index below
            // follows this rule.
            base.OnModelCreating(b);

            // minden string NOCASE
            foreach (var entityType in b.Model.GetEntityTypes())
                foreach (var prop in entityType.GetProperties().Where(p => p.ClrType == typeof(string)))
                    prop.SetCollation("NOCASE");

            b.Entity<SyncState>(x =>
            {
                // The composite key allows one sync row per entity name and scope, so the same
                // EntityName may recur under several ScopeKey values.
                x.HasKey(e => new { e.EntityName, e.ScopeKey });
            });

            b.Entity<FriendLink>(entity =>
            {
                /* 2) Egyediség: (RequesterUserId, AddresseeUserId) – irány szerint is egyedi */
                entity.HasKey(x => x.LinkUid);
                // The pair is ordered, so a link from A to B and a link from B to A can both
                // exist, but a second A-to-B row is rejected.
                entity.HasIndex(x => new { x.RequesterUserId, x.AddresseeUserId })
                      .IsUnique();
                /* Kapcsolatok: explicit */
                entity.HasOne(fl => fl.Requester)
                      .WithMany()
                      .HasForeignKey(fl => fl.RequesterUserId)
                      .OnDelete(DeleteBehavior.NoAction);

                // Both foreign keys point at the same user table with NoAction. The database
                // therefore does not cascade, and the links referring to a user must go before
                // that user.
                entity.HasOne(fl => fl.Addressee)
                      .WithMany()
                      .HasForeignKey(fl => fl.AddresseeUserId)
                      .OnDelete(DeleteBehavior.NoAction);
            });

            // ---------- USER LANGUAGES ----------
            b.Entity<UserLanguage>(e =>
            {
                // This index is not unique, so a user may hold more than one row for the same
                // language.
                e.HasIndex(x => new { x.UserId, x.Language });
            });


            // ---------- UserNote ----------
            b.Entity<UserNote>(e =>
            {
                // PK: Uid
                e.HasKey(x => x.NoteUid);

                // felhasználó + forrás egyedisége
                e.HasIndex(x => new { x.SourceTable, x.SourceUid, x.CreatedBy })
                 .IsUnique();
            });


            // --- Lesson: Visibility int-ként tárolva, index (OwnerId, Visibility)
            b.Entity<Lesson>(e =>
            {
                // The value is stored as its integer form, so changing the numbers behind
                // Visibility would reinterpret rows that are already stored.
                e.Property(l => l.Visibility)
                    .HasConversion<int>();      // <-- EF fordítás

                // The owner comes first, so owner-only lookups can also use this index.
                e.HasIndex(l => new { l.OwnerId, l.Visibility });

                // This is a self-reference: a lesson whose CourseUid is set becomes one of that
                // course lesson's ChildLessons.
                e.HasMany(l => l.ChildLessons)
                 .WithOne(l => l.Course)
                 .HasForeignKey(l => l.CourseUid); // parent mezője
            });

            //- készüljön index lesson_items.SentenceItemUid-ra,
            b.Entity<LessonItem>(e =>
            {
                // Without this index, clearing SentenceItemUid when a sentence is deleted would
                // mean scanning every lesson item.
                e.HasIndex(x => x.SentenceItemUid);

                // Deleting a lesson removes its items.
                e.HasOne(x => x.Lesson)
                 .WithMany(l => l.Items)
                 .HasForeignKey(x => x.LessonUid)
                 .OnDelete(DeleteBehavior.Cascade);

                // Deleting the referenced sentence only nulls SentenceItemUid on the items, which
                // keeps them.
                e.HasOne(x => x.Sentence)
                 .WithMany()
                 .HasForeignKey(x => x.SentenceItemUid)
                 .OnDelete(DeleteBehavior.SetNull);
            });

            // Több lecke ugyanazon a kategórián belül: user + lecke egyedi
            b.Entity<UserLessonLink>(e =>
            {
                // A user can link a given lesson only once.
                e.HasIndex(x => new { x.UserId, x.LessonUid }).IsUnique();

                // RowVersion exists only as a shadow property and acts as a concurrency token, so
                // saving a row whose stored value changed since it was loaded throws
                // DbUpdateConcurrencyException.
                e.Property<byte[]>("RowVersion").IsRowVersion();
            });

            // vocab: Lexeme ↔ Words is lehessen 1:N; a Lexeme a szótárat pótolja.
            b.Entity<WordLexeme>(e =>
            {
                // Lexeme ↔ Word 1:N
                e.HasIndex(x => new { x.LangTarget, x.Lemma }).IsUnique(); // csak a „köteg” szinten
                // With NOCASE, "EN-us" and "en-US" under the same lemma collide on the unique
                // index above.
                e.Property(x => x.LangTarget).HasMaxLength(16);   // "dan", "en-US" is belefér
                // The lemma limit is 200 characters.
                e.Property(x => x.Lemma).HasMaxLength(200);
            });

            // vocab: Word: index (LexemeId, Source, SenseIndex, LangTarget)
            b.Entity<Word>(e =>
            {
                // Index a gyors kereséshez a LexemeId, Source, SenseIndex és LangTarget alapján
                e.HasIndex(w => new { w.LexemeId, w.Source, w.SenseIndex, w.LangTarget });

                // Restrict blocks deleting a lexeme while any Word still points at it, so its
                // senses must be removed first.
                e.HasOne(w => w.Lexeme)
                 .WithMany(l => l.Senses)
                 .HasForeignKey(w => w.LexemeId)
                 .OnDelete(DeleteBehavior.Restrict);
            });

            // WordForm follows the same restrict rule as Word.
            b.Entity<WordForm>(e =>
            {
                // A normalised form text maps to at most one row per language, so a form cannot be
                // shared by two lexemes in the same language.
                e.HasIndex(x => new { x.FormTextNorm, x.LangTarget }).IsUnique();

                // A lexeme that still has forms cannot be deleted.
                e.HasOne(x => x.Lexeme)
                 .WithMany(l => l.Forms)
                 .HasForeignKey(x => x.LexemeId)
                 .OnDelete(DeleteBehavior.Restrict);
            });

            // Mondatok (publikus/privát töltés)
            //- készüljön egy index (WordId, LangTarget, LangNative, SenseIndex, Sentence) specifikusan
            // vocab
            b.Entity<WordSentence>(e =>
            {
                // A sentence may repeat for a word only if it differs in language pair or sense
                // index, compared case-insensitively.
                e.HasIndex(s => new
                {
                    s.WordId,
                    s.LangTarget,
                    s.LangNative,
                    s.SenseIndex,
                    s.Sentence
                })
                .IsUnique();
            });
            // (private)
            b.Entity<WordSentence>(e =>
            {
                // This second block declares the same column set again, which ends in the same
                // single unique index on WordSentence.
                e.HasIndex(s => new
                {
                    s.WordId,
                    s.LangTarget,
                    s.LangNative,
                    s.SenseIndex,
                    s.Sentence
                })
                .IsUnique();
            });

            // These overrides live once per user and lesson item, carry a soft-delete marker and
            // use a row-version token.
            b.Entity<UserTargetChunksOverride>(e =>
            {

                // The unique index still covers soft-deleted rows. A hidden row with DeletedAt set
                // therefore keeps its user and item slot, and inserting a fresh row for that pair
                // fails until the old one is reused or removed.
                e.HasIndex(x => new { x.UserId, x.LessonItemUid }).IsUnique(); // egy sor legyen user+item
                // This index lets all of a user's overrides for one lesson be fetched without
                // going item by item.
                e.HasIndex(x => x.LessonUid); // gyors szűréshez/lekéréshez

                // Every query on this set skips rows whose DeletedAt is set, unless the query
                // calls IgnoreQueryFilters.
                e.HasQueryFilter(p => p.DeletedAt == null); // átmeneti, amíg szinkronizálunk

                // This is the same shadow concurrency token as on UserLessonLink.
                e.Property<byte[]>("RowVersion").IsRowVersion();
            });

            // TransLang is part of the key here, so one user and item can hold one native-chunk
            // override per translation language.
            b.Entity<UserNativeChunksOverride>(e =>
            {
                // This works like the target-chunk index, with TransLang added to the key.
                e.HasIndex(x => new { x.UserId, x.LessonItemUid, x.TransLang }).IsUnique();
                e.HasIndex(x => x.LessonUid);

                // Soft-deleted rows are hidden from ordinary queries, though they still count
                // against the unique index above.
                e.HasQueryFilter(p => p.DeletedAt == null); // átmeneti, amíg szinkronizálunk

                // The shadow row version turns a concurrent edit into a concurrency exception
                // instead of a silent overwrite.
                e.Property<byte[]>("RowVersion").IsRowVersion();
            });

                // a “kanonikus” explicit override-ok csak ezt használják:
                b.Entity<UserNativeOverride>(e =>
                {
                    // (UserId, LessonItemUid, TransLang) legyen UNIQUE
                    e.HasIndex(x => new { x.UserId, x.LessonItemUid, x.TransLang })
                     .IsUnique(); // SQL UNIQUE (adat)

                    // This is a non-unique index for loading every override of a lesson.
                    e.HasIndex(x => x.LessonUid);

                        // The filter hides soft-deleted rows in the same way as on the
                        // chunk-override sets.
                        e.HasQueryFilter(p => p.DeletedAt == null);   // átmeneti, amíg szinkronizálunk

                    // Concurrent saves on one override are caught by this token.
                    e.Property<byte[]>("RowVersion").IsRowVersion();
                });


                // ---------- Lecke megosztások ----------
                b.Entity<LessonShare>(e =>
                {
                    // A lesson can be shared with a given user only once, and deleting the lesson
                    // cascades to its shares.
                    e.HasIndex(x => new { x.LessonUid, x.TargetUserId }).IsUnique();

                    // 1 lecke – sok megosztás
                    e.HasOne(x => x.Lesson)
                     .WithMany(l => l.Shares)
                     .HasForeignKey(x => x.LessonUid)
                     .OnDelete(DeleteBehavior.Cascade);
                });

            // translations
            b.Entity<Translation>(e =>
                {
                // minden bejegyzés csak egyszer szerepelhessen a (SourceTable, SourceField, SourceUid) + TransLang kombinációban
                // készüljön index (SourceTable, SourceField, SourceUid, TransLang) specifikusan
                e.HasIndex(t => new
                {
                    t.SourceTable,
                    t.SourceField,
                    t.SourceUid,
                    t.TransLang
                }).IsUnique();

                // Translations tied to a lesson are deleted along with it.
                e.HasOne(t => t.Lesson)
                .WithMany()
                .HasForeignKey(t => t.LessonUid)
                .OnDelete(DeleteBehavior.Cascade);
            });

            // ---------- Nyelvtan ----------
            b.Entity<GrammarSet>()
                .HasIndex(x => new { x.LessonUid, x.Version })
                .IsUnique();

            // Group keys must be unique within one grammar set. GrammarSet itself is unique per
            // lesson and version, so each lesson version holds exactly one set.
            b.Entity<GrammarGroupRow>()
                .HasIndex(x => new { x.GrammarSetId, x.GroupKey })
                .IsUnique();

            // ---------- LearningItem ----------
            b.Entity<LearningItem>()
                .HasIndex(x => new { x.UserId, x.TargetLang, x.LBUid, x.SourceTable, x.SourceId })
                .IsUnique();

            // The unique index above allows the same source record once per learning book (LBUid),
            // user and target language. This non-unique index finds that record across all books.
            b.Entity<LearningItem>()
                .HasIndex(x => new { x.UserId, x.TargetLang, x.SourceTable, x.SourceId });

            // This index lists the items of one book filtered by source table.
            b.Entity<LearningItem>()
                .HasIndex(x => new { x.UserId, x.TargetLang, x.LBUid, x.SourceTable });

            // FlashcardHistory: kötelező mezők és statisztikai indexek
            b.Entity<FlashcardHistory>(e =>
            {
                // HistoryUid, UserId and SourceId must be non-null when saved.
                e.Property<string>(x => x.HistoryUid).IsRequired();

                e.Property(x => x.UserId).IsRequired();
                e.Property(x => x.SourceId).IsRequired();

                // Both masks are stored as integers, so SrsState rows that hold the same mask
                // values compare equal.
                e.Property(x => x.PromptMask).HasConversion<int>();
                e.Property(x => x.AnswerMask).HasConversion<int>();

                // hozzáadott — leckénként statisztikák
                e.HasIndex(x => new { x.UserId, x.SourceTable, x.SourceRootId, x.CreatedAt });

                // globális, minden lecke statisztika → magasabb szintek számára
                e.HasIndex(x => new { x.UserId, x.SourceId, x.CreatedAt });
            });

            // ---------- Quiz ----------
            b.Entity<QuizQuestion>(e =>
            {
                // Each origin record yields at most one question.
                e.HasIndex(q => new { q.Origin, q.OriginId }).IsUnique();
            });

            // Option positions are unique within a question: a second option with Index 0 on the
            // same QuestionUid is rejected.
            b.Entity<QuizOption>(e =>
            {
                // The options relationship is declared from the QuizQuestion side inside this
                // block, and deleting a question removes its options.
                e.HasIndex(o => new { o.QuestionUid, o.Index }).IsUnique();

                // OPTIONS ↔ QUESTION
                b.Entity<QuizQuestion>()
                    .HasMany(q => q.Options) // ← a Question.Options lesz FK
                    .WithOne(o => o.Question) // visszamutató nav. prop
                    .HasForeignKey(o => o.QuestionUid) // FK az option-on
                    .OnDelete(DeleteBehavior.Cascade);

            });

            // Deleting a question also removes its attempts through QuestionUid.
            b.Entity<QuizQuestion>(e =>
            {
                // ALIGN: ATTEMPTS ↔ QUESTION
                b.Entity<QuizQuestion>()
                    .HasMany(q => q.Attempts) // <-- a Question.Attempts lesz FK navigáció
                    .WithOne(a => a.Question) // visszamutató nav. prop
                    .HasForeignKey(a => a.QuestionUid) // FK az attempt-on
                    .OnDelete(DeleteBehavior.Cascade);
            });

            // ---------- SRS Állapot ----------
            b.Entity<SrsState>(e =>
            {
                // SRS egyedi kulcs
                e.HasIndex(s => new { s.UserId, s.SourceTable, s.SourceRootId, s.SourceId, s.PromptMask, s.AnswerMask }).IsUnique();

                // következő esedékesség index – napi lekéréshez
                e.HasIndex(s => new { s.UserId, s.SourceTable, s.SourceRootId, s.DueAt });
            });


            // A user holds one grade per lexeme key, so a new grade has to update the existing
            // row.
            b.Entity<LexemeGrade>(e =>
            {
                // egy szócsaládhoz pontosan 1 aktuális jegy
                e.HasIndex(g => new { g.UserId, g.LexemeKey }).IsUnique();
            });

            // A lexeme key is recorded once per lesson even when several items contain it. The
            // separate item index then serves lookups by item.
            b.Entity<LessonItemLexeme>(e =>
            {
                // egy sor = (LessonUid, LexemeKey) egyedi
                e.HasIndex(x => new { x.LessonUid, x.LexemeKey }).IsUnique();
                // This index is not unique, so one lesson item can map to several lexemes.
                e.HasIndex(x => new { x.LessonItemUid });
            });


            // A “Mentett jelentés” lokális tára a publikus tartalomhoz (hibrid szinkron)
            b.Entity<SavedSenseLocal>(e =>
            {
                // idempotencia kulcs — duplikált beszúrás ellen
                e.HasIndex(x => x.DedupKey).IsUnique();

                // lekérdezés szinkron- és módosítási idő szerint
                e.HasIndex(x => x.SyncedAt);
                // Together with SyncedAt, this index lets changed or unsynced rows be selected by
                // time without a full scan.
                e.HasIndex(x => x.UpdatedAt);
            });

            // -------- Fiók - Tanulók csoportjai - PublisherMember --------
            b.Entity<PublisherMember>(entity =>
            {
                // 1 user 1 kiadóhoz 1-szer szerepelhet
                entity.HasIndex(e => new { e.PublisherId, e.UserId })
                      .IsUnique()
                      .HasDatabaseName("ux_publisher_member_publisher_user");

                // Mezők
                entity.Property(e => e.PublisherId)
                      .HasMaxLength(10)
                      .IsRequired();

                // Both member keys are capped at 10 characters. The explicit index name keeps the
                // database name fixed regardless of EF naming conventions, and deleting a
                // publisher removes its members.
                entity.Property(e => e.UserId)
                      .HasMaxLength(10)
                      .IsRequired();

                // Kapcsolat
                entity.HasOne(e => e.Publisher)
                      .WithMany(p => p.Members)
                      .HasForeignKey(e => e.PublisherId)
                      .OnDelete(DeleteBehavior.Cascade);
            });


            // -------- Hozzáférés --------
            b.Entity<LessonAccess>(entity =>
            {
                // Kulcs
                entity.HasKey(e => e.AccessUid);

                // LessonUid + GrantedToUserId + AccessType egyedi
                entity.HasIndex(e => new { e.LessonUid, e.GrantedToUserId, e.AccessType })
                      .IsUnique()
                      .HasDatabaseName("ux_lesson_access_lesson_user_type");

                // Mezők
                entity.Property(e => e.LessonUid)
                      .HasMaxLength(36)
                      .IsRequired();

                // The granted-to and granted-by user ids are required, limited to 10 characters,
                // and the same length as PublisherMember.UserId.
                entity.Property(e => e.GrantedToUserId)
                      .HasMaxLength(10)
                      .IsRequired();

                // LessonUid allows 36 characters, so one user can hold several grants on a lesson
                // only if each grant has a different AccessType.
                entity.Property(e => e.GrantedByUserId)
                      .HasMaxLength(10)
                      .IsRequired();
            });
        }
    }
}

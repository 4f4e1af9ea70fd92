/*
 * Records the shape of the SQLite database behind LocalDbContext: per mapped entity its table,
 * column types, NOCASE collation, length limits, nullability, key and indexes, then the foreign
 * keys between entities. EF Core's migration tools compare the live model against this record to
 * decide what the next migration must change, so editing it alters the next migration, not the
 * database. BuildModel fills one ModelBuilder in three passes: columns, keys and indexes; then
 * relationships; then principal-side collection navigations, which can be named only once the
 * relationships creating them exist. Entities are named by string, so the record does not depend
 * on the domain classes.
 */
using Microsoft.EntityFrameworkCore;

namespace Zalrator.Migrations.Sqlite.Migrations {
    /// <summary>
    /// Binds this snapshot to LocalDbContext, which is how the migration tools pick it out when an
    /// assembly holds snapshots for more than one context; the type argument must name the same
    /// context as the migrations it accompanies.
    /// </summary>
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(Zalrator.Data.LocalDbContext))]
    internal class LocalDbContextModelSnapshot : Microsoft.EntityFrameworkCore.Infrastructure.ModelSnapshot {
        /// <summary>
        /// Called by EF Core, not by application code, when the tools need the last recorded model.
        /// Adding a migration with the EF tools rewrites this body from the current model, so an
        /// edit made only here is replaced; a schema change belongs in the model configuration,
        /// followed by a new migration.
        /// </summary>
        protected override void BuildModel(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder) {
            // Stores which EF Core release last wrote this record as a model annotation; it has no
            // effect on any table or column.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.1");
            // Usage log rows keyed by the string Uid. Only the primary key is indexed, so a lookup
            // by UserId, LessonUid, Feature or time has no index to use and reads the whole table.
            modelBuilder.Entity("Zalrator.Domain.Entities.AiDirectUsageLog", b => {
                // No value generation is configured for this key, so Uid has to be set before
                // insert; a second row with the same Uid, or one differing only in ASCII letter
                // case under NOCASE, is rejected by the primary key. SQLite does not enforce the
                // length limit on a TEXT column.
                b.Property<string>("Uid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                // decimal has no SQLite type of its own: it is stored as TEXT.
                b.Property<decimal>("AuCharged").HasColumnType("TEXT");
                // Because these decimals are TEXT, any comparison or ORDER BY done in SQL compares
                // strings: "10.5" sorts before "9.0" because '1' comes before '9', so numeric
                // ordering or range filters on these columns need care.
                b.Property<decimal>("AuComputed").HasColumnType("TEXT");
                // Required strings get a NOT NULL column; value-type properties such as
                // ChargeApplied and TokensIn are NOT NULL as well because their CLR types cannot
                // hold null.
                b.Property<string>("Channel").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                // A bool is stored as INTEGER, 0 for false and 1 for true.
                b.Property<bool>("ChargeApplied").HasColumnType("INTEGER");
                b.Property<decimal>("CostUsd").HasColumnType("TEXT");
                // CreatedAt is a DateTimeOffset kept as text with its offset, so text order is not
                // instant order across offsets: 10:00+02:00, which is 08:00 UTC, sorts after
                // 09:00+00:00 although it happened first.
                b.Property<System.DateTimeOffset>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("Feature").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LessonUid").HasColumnType("TEXT").UseCollation("NOCASE");
                // MetaJson has no length limit and is stored as plain text; nothing in the schema
                // checks that it holds valid JSON.
                b.Property<string>("MetaJson").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Model").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Provider").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("TokensIn").HasColumnType("INTEGER");
                b.Property<int>("TokensOut").HasColumnType("INTEGER");
                // UserId is nullable here, so a usage row can exist without a user.
                b.Property<string>("UserId").HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("Uid");
                // The table name is set explicitly rather than taken from the entity name, so
                // renaming the entity type does not by itself rename the table.
                b.ToTable("ai_direct_usage_log");
            });

            // Audio files attached to a playlist. The key is an integer the database assigns, and
            // PlaylistId ties each file to exactly one Playlist through the required, cascading
            // relationship declared in the relationship pass.
            modelBuilder.Entity("Zalrator.Domain.Entities.AudioFileItem", b => {
                // An INTEGER primary key marked ValueGeneratedOnAdd is filled by SQLite on insert:
                // EF leaves the column out of the INSERT while the property holds 0 and reads the
                // assigned value back, so a new entity's Id stays 0 until SaveChanges completes.
                b.Property<int>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                // Duration is a TimeSpan stored as text, so summing or comparing durations inside
                // SQL works on strings rather than on lengths of time.
                b.Property<System.TimeSpan>("Duration").HasColumnType("TEXT");
                b.Property<string>("FilePath").IsRequired().HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Name").IsRequired().HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("PlaylistId").HasColumnType("INTEGER");
                b.HasKey("Id");
                // Indexes the foreign key so listing a playlist's files and the cascade delete
                // from a playlist can find the children without a full scan.
                b.HasIndex("PlaylistId");
                b.ToTable("audio_file_item");
            });

            // Category rows with an integer surrogate key. CategoryID is a separate text code with
            // no unique index, so nothing in the schema stops two rows, even in the same Lang,
            // from sharing a CategoryID.
            modelBuilder.Entity("Zalrator.Domain.Entities.Category", b => {
                b.Property<int>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER");
                b.Property<string>("CategoryID").IsRequired().HasMaxLength(30).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("CategoryName").IsRequired().HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("Lang").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                // OrderNo is a plain integer with no index or uniqueness, so two categories can
                // hold the same position number.
                b.Property<int>("OrderNo").HasColumnType("INTEGER");
                // CreatedAt and UpdatedAt are non-nullable DateTime values stored as text; a
                // DateTime's Kind is not part of that text, so a value written as UTC reads back
                // with Kind Unspecified.
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.HasKey("Id");
                b.ToTable("category");
            });

            // History rows with a string key, each holding a grade, prompt and answer masks,
            // optional timings and state JSON before and after, tied to a user and to a source row
            // by table name and id. The source link is plain text with no foreign key, so deleting
            // the named source row leaves its history in place.
            modelBuilder.Entity("Zalrator.Domain.Entities.FlashcardHistory", b => {
                b.Property<string>("HistoryUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("AlgoVersion").HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Algorithm").HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("AnswerMask").HasColumnType("INTEGER");
                // AnswerMs, DurationMs and PromptMs are nullable, so NULL means no timing was
                // stored, distinct from a stored 0.
                b.Property<int?>("AnswerMs").HasColumnType("INTEGER");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("CreatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int?>("DurationMs").HasColumnType("INTEGER");
                b.Property<int>("Grade").HasColumnType("INTEGER");
                // IsToDelete is only a stored flag; it deletes nothing by itself, and rows
                // carrying it stay in the table and in its indexes, including unique ones.
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<int>("PromptMask").HasColumnType("INTEGER");
                b.Property<int?>("PromptMs").HasColumnType("INTEGER");
                b.Property<double?>("Score").HasColumnType("REAL");
                b.Property<string>("SessionType").IsRequired().HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceId").IsRequired().HasMaxLength(128).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceRootId").IsRequired().HasMaxLength(128).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceTable").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("StateAfterJson").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("StateBeforeJson").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UpdatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                // UserId is required and capped at 10 characters in the model, though SQLite
                // accepts longer text; NOCASE means "ab1" and "AB1" match in filters and in the
                // indexes below.
                b.Property<string>("UserId").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("HistoryUid");
                // Index columns run UserId, SourceId, CreatedAt, so it serves a query that fixes a
                // user and a source and orders or ranges on CreatedAt; a query filtering on
                // SourceId alone cannot seek with it, since a composite index is searched from its
                // leftmost column.
                b.HasIndex("UserId", "SourceId", "CreatedAt");
                // A second access path over the same table: user, source table, root id, then
                // time, for reading history grouped under a root rather than under a single source
                // id.
                b.HasIndex("UserId", "SourceTable", "SourceRootId", "CreatedAt");
                b.ToTable("flashcard_history");
            });

            // Friend rows keyed by UserId, so each user id, compared without ASCII case, appears
            // once. FriendLink's two user columns and the share tables' TargetUserId reference
            // this key, so with SQLite foreign keys enforced a user id needs a Friend row before
            // any of those rows can name it.
            modelBuilder.Entity("Zalrator.Domain.Entities.Friend", b => {
                b.Property<string>("UserId").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("DisplayName").IsRequired().HasMaxLength(30).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Email").IsRequired().HasMaxLength(50).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                // TimeZoneId is optional free text; nothing here checks it against a list of time
                // zones.
                b.Property<string>("TimeZoneId").HasMaxLength(50).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.HasKey("UserId");
                b.ToTable("friend");
            });

            // Links between two Friend rows with a status, request and response times and optional
            // blocking details. Both user columns are required foreign keys into friend with no
            // delete action, set in the relationship pass.
            modelBuilder.Entity("Zalrator.Domain.Entities.FriendLink", b => {
                b.Property<string>("LinkUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("AddresseeUserId").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("BlockedAt").HasColumnType("TEXT");
                // BlockedByUserId is free text with no foreign key, so it is not checked against
                // friend.
                b.Property<string>("BlockedByUserId").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<string>("Note").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("RequestedAt").HasColumnType("TEXT");
                b.Property<string>("RequesterUserId").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("RespondedAt").HasColumnType("TEXT");
                // Status is an integer column; the schema does not restrict which integers it
                // holds.
                b.Property<int>("Status").HasColumnType("INTEGER");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.HasKey("LinkUid");
                // AddresseeUserId gets its own index because the unique index below starts with
                // RequesterUserId and so cannot serve lookups by addressee alone.
                b.HasIndex("AddresseeUserId");
                // Uniqueness is on the ordered pair: with requester A and addressee B stored, a
                // second A-to-B row is rejected, but a B-to-A row is still allowed, so one pair of
                // users can have two links in opposite directions.
                b.HasIndex("RequesterUserId", "AddresseeUserId").IsUnique(true);
                b.ToTable("friend_link");
            });

            // Example rows under a grammar group. GrammarGroupId is a required foreign key with
            // cascade delete, so removing a group removes its examples; SentenceItemUid is
            // required text but has no foreign key, so it is not checked against lesson_item.
            modelBuilder.Entity("Zalrator.Domain.Entities.GrammarExampleRow", b => {
                b.Property<string>("GrammarExampleId").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("GrammarGroupId").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Note").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SentenceItemUid").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Snippet").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("GrammarExampleId");
                b.HasIndex("GrammarGroupId");
                b.ToTable("grammar_example_row");
            });

            // Groups within a grammar set, each with an HTML body, summary, level, topic key,
            // title and a JSON list of terms. Each group belongs to one GrammarSet through a
            // required, cascading foreign key.
            modelBuilder.Entity("Zalrator.Domain.Entities.GrammarGroupRow", b => {
                b.Property<string>("GrammarGroupId").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("GrammarSetId").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("GroupKey").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("HtmlBody").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Level").IsRequired().HasMaxLength(16).HasColumnType("TEXT").UseCollation("NOCASE");
                // NoTranslateTermsJson is required, so an empty list must be stored as some
                // non-null text rather than as NULL.
                b.Property<string>("NoTranslateTermsJson").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Summary").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Title").IsRequired().HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("TopicKey").IsRequired().HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("WhyGrouped").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("GrammarGroupId");
                // Within one set a GroupKey may appear once; with NOCASE, keys "past" and "Past"
                // in the same set collide, while the same key in two different sets is allowed.
                b.HasIndex("GrammarSetId", "GroupKey").IsUnique(true);
                b.ToTable("grammar_group_row");
            });

            // Versioned grammar sets for a lesson. LessonUid is required text but has no foreign
            // key to lesson, so deleting a lesson leaves its sets in place.
            modelBuilder.Entity("Zalrator.Domain.Entities.GrammarSet", b => {
                b.Property<string>("GrammarSetId").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("BaseLang").IsRequired().HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("LessonUid").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Model").IsRequired().HasMaxLength(30).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("Version").HasColumnType("INTEGER");
                b.HasKey("GrammarSetId");
                // One row per lesson and version: inserting Version 2 for a lesson that already
                // has Version 2 fails, and no value generation picks the next version number, so
                // the writer of the row must choose it.
                b.HasIndex("LessonUid", "Version").IsUnique(true);
                b.ToTable("grammar_set");
            });

            // Grammar topics keyed by a string TopicId, with required title, description, language
            // and level. GrammarUnit rows depend on a topic through a cascading foreign key,
            // though the topic has no collection navigation back to them.
            modelBuilder.Entity("Zalrator.Domain.Entities.GrammarTopic", b => {
                b.Property<string>("TopicId").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("CreatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Description").IsRequired().HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Language").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Level").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("TopicTitle").IsRequired().HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UpdatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("TopicId");
                b.ToTable("grammar_topic");
            });

            // Grammar units under a topic. None of the string columns has a length limit, and
            // UnitID is a string key with no value generation, so it must be set before insert.
            modelBuilder.Entity("Zalrator.Domain.Entities.GrammarUnit", b => {
                b.Property<string>("UnitID").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("CreatedBy").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Grammar").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                // InUse is a required string, not a bool, so its allowed values are not restricted
                // by the schema.
                b.Property<string>("InUse").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Language").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Level").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("TopicId").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                // Unit is a non-null integer with no index or uniqueness, so two units of one
                // topic may share a number.
                b.Property<int>("Unit").HasColumnType("INTEGER");
                b.Property<string>("UnitTitle").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UpdatedBy").HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("UnitID");
                // TopicId is indexed to serve the cascade from grammar_topic and lookups of a
                // topic's units.
                b.HasIndex("TopicId");
                b.ToTable("grammar_unit");
            });

            // Learning books keyed by LBUid. Learning items hang off a book through a required
            // cascading foreign key, and book shares through a separate optional one.
            modelBuilder.Entity("Zalrator.Domain.Entities.LearningBook", b => {
                b.Property<string>("LBUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("CreatedBy").HasColumnType("TEXT").UseCollation("NOCASE");
                // IsArchived, IsDeleted and IsToDelete are independent INTEGER flags; the schema
                // does not stop all three being set at once, and none of them removes the row.
                b.Property<bool>("IsArchived").HasColumnType("INTEGER");
                b.Property<bool>("IsDeleted").HasColumnType("INTEGER");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<string>("LangTarget").HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                // Title and LangTarget are optional here, so a book row can exist with neither.
                b.Property<string>("Title").HasMaxLength(50).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UpdatedBy").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("UserId").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                // Visibility is an integer with no index on this table, unlike lesson, which
                // indexes it together with OwnerId.
                b.Property<int>("Visibility").HasColumnType("INTEGER");
                b.HasKey("LBUid");
                b.ToTable("learning_book");
            });

            // Shares of a learning book with another user. TargetUserId is a required foreign key
            // into friend with cascade delete, so deleting the friend row removes the book shares
            // aimed at that user.
            modelBuilder.Entity("Zalrator.Domain.Entities.LearningBookShare", b => {
                b.Property<string>("ShareUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                // Which book a share counts under in the Shares collection is decided by
                // LearningBookLBUid, not by LBUid; LBUid is required text with no foreign key of
                // its own.
                b.Property<string>("LBUid").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                // LearningBookLBUid is nullable, so a share can exist outside every book's Shares
                // collection; its delete behaviour is the default for optional relationships, set
                // in the relationship pass.
                b.Property<string>("LearningBookLBUid").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("OwnerUserId").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<string>("TargetUserId").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.HasKey("ShareUid");
                // These indexes serve the optional book relationship and lookups of what has been
                // shared with a given user.
                b.HasIndex("LearningBookLBUid");
                b.HasIndex("TargetUserId");
                b.ToTable("learning_book_share");
            });

            // Items in a learning book, each pointing at a source row by table name, id and type,
            // for one user and target language. The book link is a required cascading foreign key,
            // so deleting a book deletes its items.
            modelBuilder.Entity("Zalrator.Domain.Entities.LearningItem", b => {
                b.Property<string>("LearningItemUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("CreatedBy").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<bool>("HasQuiz").HasColumnType("INTEGER");
                b.Property<bool>("IsArchived").HasColumnType("INTEGER");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<string>("LBUid").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceId").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceTable").HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                // SourceType is an integer stored alongside the text SourceTable; nothing in the
                // schema keeps the two consistent.
                b.Property<int>("SourceType").HasColumnType("INTEGER");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<string>("TargetLang").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UpdatedBy").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("UserId").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("LearningItemUid");
                b.HasIndex("LBUid");
                // Non-unique index for listing a user's items in one language and book, narrowed
                // by source table.
                b.HasIndex("UserId", "TargetLang", "LBUid", "SourceTable");
                // Skips LBUid, so it serves finding where a given source row is already used by a
                // user in a language across all books.
                b.HasIndex("UserId", "TargetLang", "SourceTable", "SourceId");
                // Uniqueness across user, language, book, source table and source id. SQLite
                // treats NULLs as distinct in a unique index, so the rule only bites when all five
                // columns are non-null: two rows for one user, language and book with SourceId
                // NULL do not conflict, while two with SourceTable "word" and SourceId "w1" do,
                // even when they differ only in letter case.
                b.HasIndex("UserId", "TargetLang", "LBUid", "SourceTable", "SourceId").IsUnique(true);
                b.ToTable("learning_item");
            });

            // Lessons keyed by LessonUid. A lesson can point to another lesson as its course
            // through CourseUid and to a publisher through PublisherId, both optional; lesson
            // items, shares, access grants, translations, user links and notes refer back to it by
            // foreign key.
            modelBuilder.Entity("Zalrator.Domain.Entities.Lesson", b => {
                b.Property<string>("LessonUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Auditor").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("CategoryID").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                // CourseUid has no length limit and references another lesson row; a lesson with
                // NULL here is not a child of any course.
                b.Property<string>("CourseUid").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("CoverImg").HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("CreatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Duration").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Hashtags").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<string>("LangTarget").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int?>("Length").HasMaxLength(10).HasColumnType("INTEGER");
                b.Property<string>("LessonCode").HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("LessonNo").HasColumnType("INTEGER");
                b.Property<string>("LessonTitle").IsRequired().HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("LessonType").HasColumnType("INTEGER");
                b.Property<string>("Level").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                // LikeCount is a stored integer; the schema does not compute it from any other
                // rows.
                b.Property<int>("LikeCount").HasColumnType("INTEGER");
                b.Property<string>("Memo").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("OwnerId").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("PublisherId").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("RoleID").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceUrl").HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UpdatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("UploadedAt").HasColumnType("TEXT");
                b.Property<string>("VideoId").HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("Visibility").HasColumnType("INTEGER");
                b.HasKey("LessonUid");
                // CourseUid and PublisherId are indexed to serve the two optional relationships,
                // such as listing a course's child lessons.
                b.HasIndex("CourseUid");
                b.HasIndex("PublisherId");
                // Composite index for one owner's lessons filtered by visibility; a query on
                // Visibility alone cannot seek with it.
                b.HasIndex("OwnerId", "Visibility");
                b.ToTable("lesson");
            });

            // Access grants to a lesson from one user to another, of a given type, with an
            // optional expiry. The lesson link is a required cascading foreign key; the two user
            // columns are plain text with no foreign key.
            modelBuilder.Entity("Zalrator.Domain.Entities.LessonAccess", b => {
                b.Property<string>("AccessUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("AccessType").HasColumnType("INTEGER");
                b.Property<System.DateTime?>("CreatedAt").HasColumnType("TEXT");
                // ExpiresAt is nullable; the schema has no rule tying it to GrantedAt, and rows
                // past their expiry stay in the table.
                b.Property<System.DateTime?>("ExpiresAt").HasColumnType("TEXT");
                b.Property<System.DateTime>("GrantedAt").HasColumnType("TEXT");
                b.Property<string>("GrantedByUserId").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("GrantedToUserId").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<string>("LessonUid").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Note").HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<System.DateTime?>("UpdatedAt").HasColumnType("TEXT");
                b.Property<System.DateTime?>("UploadedAt").HasColumnType("TEXT");
                b.HasKey("AccessUid");
                // One grant per lesson, grantee and access type, under the fixed index name given
                // here rather than EF's default naming; a second grant of the same type to the
                // same user fails, while a grant of a different type is a separate row.
                b.HasIndex("LessonUid", "GrantedToUserId", "AccessType").IsUnique(true).HasDatabaseName("ux_lesson_access_lesson_user_type");
                b.ToTable("lesson_access");
            });

            // Artifacts produced for a lesson, each with a type, a language, required JSON data
            // and optional HTML and metadata. LessonUid and LessonItemUid are plain text with no
            // foreign key or index, so finding a lesson's artifacts reads the whole table.
            modelBuilder.Entity("Zalrator.Domain.Entities.LessonArtifact", b => {
                // A Guid key with ValueGeneratedOnAdd gets a new Guid from EF Core when the entity
                // is added with Guid.Empty, before the insert is sent, and is stored as TEXT.
                b.Property<System.Guid>("ArtifactId").ValueGeneratedOnAdd().HasColumnType("TEXT");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("DataJson").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("HtmlBody").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Lang").IsRequired().HasMaxLength(16).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LessonItemUid").HasMaxLength(64).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LessonUid").IsRequired().HasMaxLength(64).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("MetadataJson").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("Type").HasColumnType("INTEGER");
                b.HasKey("ArtifactId");
                b.ToTable("lesson_artifact");
            });

            // Lesson items, each with a type, level, order number, source reference, speaker,
            // voice and chunk text. An item may belong to a lesson and may point at another item
            // as its sentence; both links are optional.
            modelBuilder.Entity("Zalrator.Domain.Entities.LessonItem", b => {
                b.Property<string>("LessonItemUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("AudioPath").HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("CreatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("ImagePath").HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<int>("ItemType").HasColumnType("INTEGER");
                b.Property<string>("Lemma").HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LessonUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Level").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                // OrderNo is a non-null integer with no uniqueness within a lesson, so two items
                // of one lesson can share a position.
                b.Property<int>("OrderNo").HasColumnType("INTEGER");
                b.Property<string>("OwnerId").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("PhraseType").HasColumnType("INTEGER");
                b.Property<int>("PronunciationType").HasColumnType("INTEGER");
                // SentenceItemUid refers to another row of this same table; its relationship is
                // SetNull, so deleting that item clears this column instead of deleting this item.
                b.Property<string>("SentenceItemUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceId").IsRequired().HasMaxLength(64).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceTable").IsRequired().HasMaxLength(30).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Speaker").IsRequired().HasMaxLength(30).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<string>("TargetChunks").IsRequired().HasMaxLength(500).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("TargetVoice").IsRequired().HasMaxLength(50).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Timeline").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UpdatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("UploadedAt").HasColumnType("TEXT");
                b.HasKey("LessonItemUid");
                // Both optional foreign keys are indexed, which the cascade from lesson and the
                // set-null from a sentence item use to find affected rows.
                b.HasIndex("LessonUid");
                b.HasIndex("SentenceItemUid");
                b.ToTable("lesson_item");
            });

            // Lexeme occurrences in lesson items with optional Start and End integers and surface
            // text. LessonItemUid and LessonUid are plain text here with no foreign keys, so
            // deleting a lesson or item does not touch these rows.
            modelBuilder.Entity("Zalrator.Domain.Entities.LessonItemLexeme", b => {
                b.Property<string>("Uid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<int?>("End").HasColumnType("INTEGER");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<string>("LessonItemUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LessonUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LexemeKey").HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int?>("Start").HasColumnType("INTEGER");
                b.Property<string>("Surface").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<System.DateTime?>("UploadedAt").HasColumnType("TEXT");
                b.HasKey("Uid");
                b.HasIndex("LessonItemUid");
                // A lexeme key may appear once per lesson, not once per item. Both columns are
                // nullable and SQLite lets NULLs repeat in a unique index, so rows with LessonUid
                // or LexemeKey NULL are never rejected by it.
                b.HasIndex("LessonUid", "LexemeKey").IsUnique(true);
                b.ToTable("lesson_item_lexeme");
            });

            // Shares of a lesson with another user. LessonUid and TargetUserId are both required
            // cascading foreign keys, so a share is removed when either the lesson or the friend
            // row goes.
            modelBuilder.Entity("Zalrator.Domain.Entities.LessonShare", b => {
                b.Property<string>("ShareUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<string>("LessonUid").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("OwnerUserId").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<string>("TargetUserId").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.HasKey("ShareUid");
                b.HasIndex("TargetUserId");
                // One share per lesson and target user; sharing the same lesson again with the
                // same user fails.
                b.HasIndex("LessonUid", "TargetUserId").IsUnique(true);
                b.ToTable("lesson_share");
            });

            // Per-user grades of lexemes with optional due time, repetition and lapse counts.
            // UserId and LexemeKey are plain text with no foreign keys.
            modelBuilder.Entity("Zalrator.Domain.Entities.LexemeGrade", b => {
                b.Property<string>("Uid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<System.DateTime?>("DueAt").HasColumnType("TEXT");
                b.Property<int>("Grade").HasColumnType("INTEGER");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<int?>("Lapses").HasColumnType("INTEGER");
                b.Property<string>("LexemeKey").HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int?>("Reps").HasColumnType("INTEGER");
                b.Property<string>("SourceHint").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<System.DateTime?>("UploadedAt").HasColumnType("TEXT");
                b.Property<string>("UserId").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("Uid");
                // One row per user and lexeme key. Both columns are nullable, and SQLite does not
                // treat NULLs as equal in a unique index, so several rows with UserId NULL and the
                // same LexemeKey are all accepted.
                b.HasIndex("UserId", "LexemeKey").IsUnique(true);
                b.ToTable("lexeme_grade");
            });

            // Playlists form a tree: ParentId points at another playlist, NULL for a top-level
            // one, and audio files hang off a playlist through a cascading foreign key.
            modelBuilder.Entity("Zalrator.Domain.Entities.Playlist", b => {
                b.Property<int>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER");
                b.Property<string>("Name").IsRequired().HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int?>("ParentId").HasColumnType("INTEGER");
                b.HasKey("Id");
                // Indexes ParentId for listing a playlist's sub-playlists.
                b.HasIndex("ParentId");
                b.ToTable("playlist");
            });

            // Publishers keyed by a short string PublisherId. Lessons reference a publisher
            // optionally; members reference it through a required cascading foreign key.
            modelBuilder.Entity("Zalrator.Domain.Entities.Publisher", b => {
                b.Property<string>("PublisherId").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("CreatedAt").HasColumnType("TEXT");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<string>("Memo").HasMaxLength(500).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Name").IsRequired().HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<System.DateTime?>("UpdatedAt").HasColumnType("TEXT");
                b.Property<System.DateTime?>("UploadedAt").HasColumnType("TEXT");
                b.HasKey("PublisherId");
                b.ToTable("publisher");
            });

            // Membership of a user in a publisher with an integer Role. UserId is plain text with
            // no foreign key.
            modelBuilder.Entity("Zalrator.Domain.Entities.PublisherMember", b => {
                b.Property<string>("Uid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("CreatedAt").HasColumnType("TEXT");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<string>("PublisherId").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("Role").HasColumnType("INTEGER");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<System.DateTime?>("UpdatedAt").HasColumnType("TEXT");
                b.Property<System.DateTime?>("UploadedAt").HasColumnType("TEXT");
                b.Property<string>("UserId").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("Uid");
                // A user can be a member of a given publisher once, under the fixed index name
                // given here.
                b.HasIndex("PublisherId", "UserId").IsUnique(true).HasDatabaseName("ux_publisher_member_publisher_user");
                b.ToTable("publisher_member");
            });

            // Answers to quiz questions with the chosen option index, correctness, grade and
            // elapsed time. The question link is optional but cascading, so deleting a question
            // deletes its attempts, while an attempt with QuestionUid NULL belongs to no question.
            modelBuilder.Entity("Zalrator.Domain.Entities.QuizAttempt", b => {
                b.Property<string>("AttemptUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<int>("ElapsedMs").HasColumnType("INTEGER");
                b.Property<int>("Grade").HasColumnType("INTEGER");
                b.Property<bool>("IsCorrect").HasColumnType("INTEGER");
                b.Property<string>("QuestionUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                // SelectedIndex is stored as given; nothing in the schema checks it against
                // quiz_option or CorrectIndex.
                b.Property<int>("SelectedIndex").HasColumnType("INTEGER");
                b.HasKey("AttemptUid");
                b.HasIndex("QuestionUid");
                b.ToTable("quiz_attempt");
            });

            // Answer options of a quiz question, each with an index, a correctness flag and
            // optional HTML, image and audio.
            modelBuilder.Entity("Zalrator.Domain.Entities.QuizOption", b => {
                b.Property<string>("OptionUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("AudioPath").HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("ContentHtml").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("ImagePath").HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("Index").HasColumnType("INTEGER");
                b.Property<bool>("IsCorrect").HasColumnType("INTEGER");
                b.Property<string>("QuestionUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("OptionUid");
                // An Index may appear once per question; with QuestionUid NULL the rule does not
                // apply, since SQLite lets NULLs repeat in a unique index.
                b.HasIndex("QuestionUid", "Index").IsUnique(true);
                b.ToTable("quiz_option");
            });

            // Quiz questions with stem, explanation, type, difficulty, tags and a source
            // reference; a question may belong to a session and owns its options and attempts.
            modelBuilder.Entity("Zalrator.Domain.Entities.QuizQuestion", b => {
                b.Property<string>("QuestionUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                // CorrectIndex is stored apart from the options' IsCorrect flags, and nothing in
                // the schema ties the two together.
                b.Property<int>("CorrectIndex").HasColumnType("INTEGER");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("Difficulty").HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("ExplanationHtml").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Origin").HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("OriginId").HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SentenceItemUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SessionUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceId").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceTable").HasMaxLength(30).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("StemHtml").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("TagsJson").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Type").HasMaxLength(30).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.HasKey("QuestionUid");
                b.HasIndex("SessionUid");
                // Origin and OriginId together identify a question at most once; both are
                // nullable, so questions lacking either are not limited by this index.
                b.HasIndex("Origin", "OriginId").IsUnique(true);
                b.ToTable("quiz_question");
            });

            // Quiz sessions with a required source type, optional title and user, and a JSON list
            // of source ids. Questions point to a session through an optional foreign key with the
            // default delete behaviour.
            modelBuilder.Entity("Zalrator.Domain.Entities.QuizSession", b => {
                b.Property<string>("SessionUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("SourceIdsJson").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceType").IsRequired().HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Title").HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UserId").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("SessionUid");
                b.ToTable("quiz_session");
            });

            // Role rows with an integer key; RoleID is an optional text code with no unique index.
            modelBuilder.Entity("Zalrator.Domain.Entities.Role", b => {
                b.Property<int>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("Lang").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("OrderNo").HasColumnType("INTEGER");
                b.Property<string>("RoleID").HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("RoleName").IsRequired().HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.HasKey("Id");
                b.ToTable("role");
            });

            // Saved word senses with lemma, meaning, definition, part of speech and the full sense
            // as JSON, for one lesson and sentence item. None of these links has a foreign key, so
            // saved rows stay when lessons or items change.
            modelBuilder.Entity("Zalrator.Domain.Entities.SavedSenseLocal", b => {
                b.Property<string>("Uid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                // DedupKey is required and has no length limit; it is the only column here with a
                // unique index.
                b.Property<string>("DedupKey").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Definition").IsRequired().HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LangNative").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LangTarget").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Lemma").IsRequired().HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LessonUid").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LexemeKey").IsRequired().HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Meaning").IsRequired().HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("PartOfSpeech").IsRequired().HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("SenseIndex").HasColumnType("INTEGER");
                b.Property<string>("SenseJson").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SenseKey").IsRequired().HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SentenceLessonItemUid").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Surface").IsRequired().HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.HasKey("Uid");
                // Saving a second row with an existing DedupKey fails; under NOCASE, keys
                // differing only in ASCII letter case count as the same.
                b.HasIndex("DedupKey").IsUnique(true);
                // SyncedAt and UpdatedAt are indexed on their own; SQLite orders NULL before any
                // value, so rows with SyncedAt NULL come first in an ascending scan of this index.
                b.HasIndex("SyncedAt");
                b.HasIndex("UpdatedAt");
                b.ToTable("saved_sense_local");
            });

            // Per-user scheduling settings keyed by UserId, so each user has at most one row.
            modelBuilder.Entity("Zalrator.Domain.Entities.SrsSetting", b => {
                b.Property<string>("UserId").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<int>("MaxNewCardsPerRound").HasColumnType("INTEGER");
                b.Property<int>("MaxReviewCardsPerRound").HasColumnType("INTEGER");
                // RequestRetention is a non-null double; the schema places no range on it.
                b.Property<double>("RequestRetention").HasColumnType("REAL");
                b.Property<string>("RoundTo").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("SameDayMinMinutes").HasColumnType("INTEGER");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.HasKey("UserId");
                b.ToTable("srs_setting");
            });

            // Scheduling state rows, each tying a user and a source row, given by table, root id
            // and id under a prompt and answer mask, to its due time, stability, difficulty,
            // interval, counts and last grade, with the full state as JSON.
            modelBuilder.Entity("Zalrator.Domain.Entities.SrsState", b => {
                b.Property<string>("SrsUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("AnswerMask").HasColumnType("INTEGER");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<double>("Difficulty").HasColumnType("REAL");
                // DueAt is nullable; in the due-time index NULL sorts before any time, so rows
                // without a due time come first in an ascending read.
                b.Property<System.DateTime?>("DueAt").HasColumnType("TEXT");
                b.Property<string>("FsrsJson").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("FsrsState").IsRequired().HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("Interval").HasColumnType("INTEGER");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<int>("Lapses").HasColumnType("INTEGER");
                b.Property<int?>("LastGrade").HasColumnType("INTEGER");
                b.Property<System.DateTime?>("LastReviewedAt").HasColumnType("TEXT");
                b.Property<string>("LexemeKey").HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("PromptMask").HasColumnType("INTEGER");
                b.Property<int>("Reps").HasColumnType("INTEGER");
                b.Property<string>("SourceId").IsRequired().HasMaxLength(128).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceRootId").HasMaxLength(128).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceTable").IsRequired().HasMaxLength(30).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<double>("Stability").HasColumnType("REAL");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UserId").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("SrsUid");
                // Index for listing a user's rows under one source table and root, ordered by
                // DueAt.
                b.HasIndex("UserId", "SourceTable", "SourceRootId", "DueAt");
                // At most one row per user, source table, root, source id and mask pair.
                // SourceRootId is nullable, and SQLite lets NULLs repeat in a unique index, so two
                // rows identical except that SourceRootId is NULL are both accepted.
                b.HasIndex("UserId", "SourceTable", "SourceRootId", "SourceId", "PromptMask", "AnswerMask").IsUnique(true);
                b.ToTable("srs_state");
            });

            // Queue of pending sync actions, each naming an entity, its key, an action type and an
            // optional JSON payload, with retry bookkeeping. The integer key is assigned by SQLite
            // on insert.
            modelBuilder.Entity("Zalrator.Domain.Entities.SyncQueue", b => {
                b.Property<int>("QueueUid").ValueGeneratedOnAdd().HasColumnType("INTEGER");
                b.Property<string>("ActionType").IsRequired().HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("EntityKey").IsRequired().HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("EntityName").IsRequired().HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                // LastTriedAt is NULL until a try is recorded; RetryCount is a non-null integer
                // with no upper bound in the schema.
                b.Property<System.DateTime?>("LastTriedAt").HasColumnType("TEXT");
                b.Property<string>("PayloadJson").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("RetryCount").HasColumnType("INTEGER");
                // No index besides the key, so reading the queue in key order uses the key itself,
                // while filtering by entity or retry count reads the table.
                b.HasKey("QueueUid");
                b.ToTable("sync_queue");
            });

            // Sync progress per entity name and scope key, with the last synced time.
            modelBuilder.Entity("Zalrator.Domain.Entities.SyncState", b => {
                b.Property<string>("EntityName").HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("ScopeKey").HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("LastSyncedAt").HasColumnType("TEXT");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                // The key is composite in this order, so a lookup by EntityName alone can use it
                // but one by ScopeKey alone cannot; one row exists per pair, compared without
                // ASCII case.
                b.HasKey("EntityName", "ScopeKey");
                b.ToTable("sync_state");
            });

            // Cache of translated text keyed by CacheKey, with source and target language,
            // provider, model, both texts and hit bookkeeping.
            modelBuilder.Entity("Zalrator.Domain.Entities.TranslatedTextCache", b => {
                // CacheKey is the only identity and has no value generation; inserting a second
                // row with an existing key fails, so a repeat entry has to update the row already
                // there.
                b.Property<string>("CacheKey").HasMaxLength(64).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("CreatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("FromLang").IsRequired().HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                // HitCount and LastHitAt are plain stored values; the database does not update
                // them on reads.
                b.Property<int>("HitCount").HasColumnType("INTEGER");
                b.Property<System.DateTime>("LastHitAt").HasColumnType("TEXT");
                b.Property<string>("Model").HasMaxLength(64).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Provider").IsRequired().HasMaxLength(32).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceText").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("ToLang").IsRequired().HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("TranslatedText").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UpdatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("CacheKey");
                b.ToTable("translated_text_cache");
            });

            // Translations of one field of a source row into a language, with the source value and
            // its hash, voice, vendor, approval flags and version. The lesson link is optional but
            // cascading.
            modelBuilder.Entity("Zalrator.Domain.Entities.Translation", b => {
                b.Property<string>("TranslationUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<bool>("AutoTranslated").HasColumnType("INTEGER");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("CreatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<bool>("IsApproved").HasColumnType("INTEGER");
                b.Property<bool>("IsHtml").HasColumnType("INTEGER");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<string>("LessonUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Model").HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("NativeVoice").IsRequired().HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceField").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                // SourceHash is required text; the schema does not check it against SourceValue.
                b.Property<string>("SourceHash").IsRequired().HasMaxLength(64).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceKey").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceLang").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceTable").IsRequired().HasMaxLength(30).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceUid").IsRequired().HasMaxLength(64).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceValue").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<string>("TransLang").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("TranslationText").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UpdatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("UploadedAt").HasColumnType("TEXT");
                b.Property<string>("Vendor").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                // Version is a non-null integer that is not part of the unique index, so each
                // source field and language holds a single row whatever its version.
                b.Property<int>("Version").HasColumnType("INTEGER");
                b.HasKey("TranslationUid");
                b.HasIndex("LessonUid");
                // One translation per source table, field, source row and target language; adding
                // a second for the same four values fails, so a newer translation has to update
                // the existing row.
                b.HasIndex("SourceTable", "SourceField", "SourceUid", "TransLang").IsUnique(true);
                b.ToTable("translation");
            });

            // Languages a user has, with native, target, good and active flags and a last-used
            // time.
            modelBuilder.Entity("Zalrator.Domain.Entities.UserLanguage", b => {
                b.Property<string>("Uid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<bool>("IsActive").HasColumnType("INTEGER");
                b.Property<bool>("IsGood").HasColumnType("INTEGER");
                b.Property<bool>("IsNative").HasColumnType("INTEGER");
                b.Property<bool>("IsTarget").HasColumnType("INTEGER");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<string>("Language").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("LastUsedAt").HasColumnType("TEXT");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UserId").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("Uid");
                // The (UserId, Language) index is not unique, so a user can hold more than one row
                // for the same language.
                b.HasIndex("UserId", "Language");
                b.ToTable("user_language");
            });

            // Folders of lessons per user, nested through ParentFolderUid; neither that column nor
            // UserId has a foreign key or index, so the tree is not checked by the database and
            // listing children reads the table.
            modelBuilder.Entity("Zalrator.Domain.Entities.UserLessonFolder", b => {
                b.Property<string>("FolderUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("FolderTitle").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("ParentFolderUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("SortOrder").HasColumnType("INTEGER");
                b.Property<string>("UserId").HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("FolderUid");
                b.ToTable("user_lesson_folder");
            });

            // A user's link to a lesson with pin, folder and last-opened data. The lesson link is
            // a required cascading foreign key; FolderUid is plain text with no foreign key.
            modelBuilder.Entity("Zalrator.Domain.Entities.UserLessonLink", b => {
                b.Property<string>("LinkUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("FolderUid").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<bool>("IsPinned").HasColumnType("INTEGER");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<System.DateTime?>("LastOpenedAt").HasColumnType("TEXT");
                b.Property<string>("LessonUid").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                // RowVersion is a concurrency token generated on insert and update: EF sends no
                // value for it, reads it back after saving, and puts its loaded value in the WHERE
                // of an UPDATE or DELETE, so if the row changed since it was read no row matches
                // and SaveChanges throws DbUpdateConcurrencyException.
                b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate().HasColumnType("BLOB");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UserId").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("LinkUid");
                b.HasIndex("LessonUid");
                // One link per user and lesson; a second link for the same pair fails.
                b.HasIndex("UserId", "LessonUid").IsUnique(true);
                b.ToTable("user_lesson_link");
            });

            // A user's override of the native chunks for one lesson item in one translation
            // language, with an optional DeletedAt time and a concurrency token. RowUid has no
            // length limit and no value generation.
            modelBuilder.Entity("Zalrator.Domain.Entities.UserNativeChunksOverride", b => {
                b.Property<string>("RowUid").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("DeletedAt").HasColumnType("TEXT");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<string>("LessonItemUid").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LessonUid").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("NativeChunks").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate().HasColumnType("BLOB");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<string>("TransLang").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UserId").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("RowUid");
                b.HasIndex("LessonUid");
                // One override per user, item and language: a user can hold different overrides of
                // one item for different languages, but not two for the same one.
                b.HasIndex("UserId", "LessonItemUid", "TransLang").IsUnique(true);
                b.ToTable("user_native_chunks_override");
            });

            // Same shape as the chunks override but holding a required Native text; LessonUid is
            // plain text indexed for lookups, not a foreign key.
            modelBuilder.Entity("Zalrator.Domain.Entities.UserNativeOverride", b => {
                b.Property<string>("RowUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("DeletedAt").HasColumnType("TEXT");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<string>("LessonItemUid").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LessonUid").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Native").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                // Same concurrency rule as the other RowVersion columns: a stale loaded value
                // makes the update match no row and SaveChanges throws.
                b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate().HasColumnType("BLOB");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<string>("TransLang").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UserId").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("RowUid");
                b.HasIndex("LessonUid");
                b.HasIndex("UserId", "LessonItemUid", "TransLang").IsUnique(true);
                b.ToTable("user_native_override");
            });

            // Notes on a source row, with DeltaJson, sanitized HTML, a text index column, title
            // and language. The lesson link is an optional foreign key with the default delete
            // behaviour.
            modelBuilder.Entity("Zalrator.Domain.Entities.UserNote", b => {
                b.Property<string>("NoteUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("CreatedBy").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("DeltaJson").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("HtmlSanitized").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<string>("LangNative").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LessonUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceTable").IsRequired().HasMaxLength(64).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceUid").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<string>("TextIndex").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Title").HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UpdatedBy").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("UserId").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("NoteUid");
                b.HasIndex("LessonUid");
                // One note per source table, source row and creator; the rule uses CreatedBy, not
                // UserId, so the UserId column takes no part in it.
                b.HasIndex("SourceTable", "SourceUid", "CreatedBy").IsUnique(true);
                b.ToTable("user_note");
            });

            // A user's override of target chunks for one lesson item; unlike the native overrides
            // it carries no language column.
            modelBuilder.Entity("Zalrator.Domain.Entities.UserTargetChunksOverride", b => {
                b.Property<string>("RowUid").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("DeletedAt").HasColumnType("TEXT");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<string>("LessonItemUid").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LessonUid").IsRequired().HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate().HasColumnType("BLOB");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<string>("TargetChunks").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UserId").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("RowUid");
                b.HasIndex("LessonUid");
                // Without a language column the unique key is just user and item, so a user holds
                // one target-chunks override per item.
                b.HasIndex("UserId", "LessonItemUid").IsUnique(true);
                b.ToTable("user_target_chunks_override");
            });

            // Word senses keyed by WordId, each belonging to a required lexeme, with lemma,
            // languages, level, meaning, definition, example, pronunciations and lookup JSON.
            modelBuilder.Entity("Zalrator.Domain.Entities.Word", b => {
                b.Property<string>("WordId").HasMaxLength(64).HasColumnType("TEXT").UseCollation("NOCASE");
                // Confidence is a nullable decimal stored as TEXT, so SQL comparisons on it
                // compare strings.
                b.Property<decimal?>("Confidence").HasColumnType("TEXT");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("CreatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Definition").HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Example").HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("ExampleTranslated").HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("IPA").HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("IPA2").HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("IPA3").HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("ImagePath").HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<bool>("IsVerified").HasColumnType("INTEGER");
                b.Property<string>("LangNative").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LangTarget").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Lemma").IsRequired().HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Level").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LexemeId").IsRequired().HasMaxLength(64).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LookupJson").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("NativeMeaning").HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("PartOfSpeech").HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Provider").HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                // SenseIndex and Source are nullable integers and appear in the lookup index
                // below, where NULLs sort before any value.
                b.Property<int?>("SenseIndex").HasColumnType("INTEGER");
                b.Property<int?>("Source").HasMaxLength(10).HasColumnType("INTEGER");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UpdatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("UploadedAt").HasColumnType("TEXT");
                b.HasKey("WordId");
                // The lookup index is not unique, so one lexeme can carry several rows with the
                // same source, sense index and target language.
                b.HasIndex("LexemeId", "Source", "SenseIndex", "LangTarget");
                b.ToTable("word");
            });

            // Inflected forms of a lexeme with the raw and normalised text, tense, note and
            // source. The lexeme link is required and restricted on delete.
            modelBuilder.Entity("Zalrator.Domain.Entities.WordForm", b => {
                b.Property<string>("FormId").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("CreatedBy").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("FormText").IsRequired().HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("FormTextNorm").IsRequired().HasMaxLength(100).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<string>("LangTarget").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LexemeId").IsRequired().HasMaxLength(64).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Note").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int?>("Source").HasMaxLength(10).HasColumnType("INTEGER");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<string>("Tense").IsRequired().HasMaxLength(20).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UpdatedBy").IsRequired().HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("FormId");
                b.HasIndex("LexemeId");
                // A normalised form text may appear once per language across all lexemes, so two
                // lexemes in one language cannot both list the same form; with NOCASE, forms
                // differing only in ASCII case also collide.
                b.HasIndex("FormTextNorm", "LangTarget").IsUnique(true);
                b.ToTable("word_form");
            });

            // Lexemes keyed by LexemeId, each holding a lemma in a target language; word senses
            // and forms depend on a lexeme.
            modelBuilder.Entity("Zalrator.Domain.Entities.WordLexeme", b => {
                b.Property<string>("LexemeId").HasMaxLength(64).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("CreatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<string>("LangTarget").IsRequired().HasMaxLength(16).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Lemma").IsRequired().HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UpdatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("LexemeId");
                // One lexeme per target language and lemma; under NOCASE, "Run" and "run" in the
                // same language are the same lemma, while the same lemma in two languages gives
                // two rows.
                b.HasIndex("LangTarget", "Lemma").IsUnique(true);
                b.ToTable("word_lexeme");
            });

            // Phrases in a language with type, level, memo, verification flag and an optional link
            // to a word.
            modelBuilder.Entity("Zalrator.Domain.Entities.WordPhrase", b => {
                b.Property<string>("PhraseId").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("CreatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<bool>("IsVerified").HasColumnType("INTEGER");
                b.Property<string>("Language").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Level").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Memo").HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("PhraseText").IsRequired().HasMaxLength(200).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("PhraseType").HasColumnType("INTEGER");
                b.Property<string>("SourceId").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceTable").HasMaxLength(30).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UpdatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("WordId").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("PhraseId");
                // WordId is indexed for the optional word relationship.
                b.HasIndex("WordId");
                b.ToTable("word_phrase");
            });

            // Example sentences for a word sense with translation, languages, level and source.
            modelBuilder.Entity("Zalrator.Domain.Entities.WordSentence", b => {
                b.Property<string>("SentenceUid").HasMaxLength(36).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("CreatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<bool>("IsToDelete").HasColumnType("INTEGER");
                b.Property<string>("LangNative").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("LangTarget").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("Level").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int>("SenseIndex").HasColumnType("INTEGER");
                b.Property<string>("Sentence").IsRequired().HasMaxLength(300).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<int?>("Source").HasMaxLength(10).HasColumnType("INTEGER");
                b.Property<string>("SourceId").HasMaxLength(64).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<string>("SourceTable").HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime?>("SyncedAt").HasColumnType("TEXT");
                b.Property<string>("Translation").HasMaxLength(300).HasColumnType("TEXT").UseCollation("NOCASE");
                b.Property<System.DateTime>("UpdatedAt").HasColumnType("TEXT");
                b.Property<string>("UpdatedBy").HasMaxLength(10).HasColumnType("TEXT").UseCollation("NOCASE");
                // WordId is required text but no relationship is declared for it, so the database
                // does not check it against word.
                b.Property<string>("WordId").IsRequired().HasMaxLength(64).HasColumnType("TEXT").UseCollation("NOCASE");
                b.HasKey("SentenceUid");
                // At most one identical sentence per word, language pair and sense index;
                // LangTarget and LangNative are nullable and SQLite lets NULLs repeat in a unique
                // index, so rows missing either language are not limited by it.
                b.HasIndex("WordId", "LangTarget", "LangNative", "SenseIndex", "Sentence").IsUnique(true);
                b.ToTable("word_sentence");
            });

            // Each HasOne names the principal entity and this side's navigation, WithMany the
            // collection on the principal if any, and OnDelete the database action. Here deleting
            // a playlist deletes its audio files, through ON DELETE CASCADE in SQLite and for
            // files EF is tracking.
            modelBuilder.Entity("Zalrator.Domain.Entities.AudioFileItem", b => {
                b.HasOne("Zalrator.Domain.Entities.Playlist", "Playlist")
                    .WithMany("AudioFiles")
                    .HasForeignKey("PlaylistId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
                b.Navigation("Playlist");
            });

            // Both links to friend use NoAction: the database takes no step of its own, so while
            // SQLite foreign keys are enforced, deleting a Friend row still named by a link as
            // requester or addressee is rejected and the links have to be removed first. Neither
            // relationship has a collection on Friend.
            modelBuilder.Entity("Zalrator.Domain.Entities.FriendLink", b => {
                b.HasOne("Zalrator.Domain.Entities.Friend", "Addressee")
                    .WithMany()
                    .HasForeignKey("AddresseeUserId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.NoAction)
                    .IsRequired();
                b.HasOne("Zalrator.Domain.Entities.Friend", "Requester")
                    .WithMany()
                    .HasForeignKey("RequesterUserId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.NoAction)
                    .IsRequired();
                b.Navigation("Addressee");
                b.Navigation("Requester");
            });

            // Cascade chain: deleting a GrammarSet deletes its groups, and each group's deletion
            // deletes its examples, so one set delete clears all three tables for that set.
            modelBuilder.Entity("Zalrator.Domain.Entities.GrammarExampleRow", b => {
                b.HasOne("Zalrator.Domain.Entities.GrammarGroupRow", "Group")
                    .WithMany("Examples")
                    .HasForeignKey("GrammarGroupId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
                b.Navigation("Group");
            });

            modelBuilder.Entity("Zalrator.Domain.Entities.GrammarGroupRow", b => {
                b.HasOne("Zalrator.Domain.Entities.GrammarSet", "Set")
                    .WithMany("Groups")
                    .HasForeignKey("GrammarSetId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
                b.Navigation("Set");
            });

            // The topic has no collection back to its units, but the relationship still cascades:
            // deleting a topic deletes its units.
            modelBuilder.Entity("Zalrator.Domain.Entities.GrammarUnit", b => {
                b.HasOne("Zalrator.Domain.Entities.GrammarTopic", "Topic")
                    .WithMany()
                    .HasForeignKey("TopicId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
                b.Navigation("Topic");
            });

            // The book side passes null for the navigation, so a share has no Book property; with
            // no OnDelete call this optional link keeps EF's default for optional relationships,
            // under which EF clears the column only on tracked shares and the database does not
            // act, so deleting a book whose untracked shares still point at it is rejected. The
            // friend link, by contrast, cascades.
            modelBuilder.Entity("Zalrator.Domain.Entities.LearningBookShare", b => {
                b.HasOne("Zalrator.Domain.Entities.LearningBook", null)
                    .WithMany("Shares")
                    .HasForeignKey("LearningBookLBUid");
                b.HasOne("Zalrator.Domain.Entities.Friend", "TargetUser")
                    .WithMany()
                    .HasForeignKey("TargetUserId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
                b.Navigation("TargetUser");
            });

            // Deleting a learning book deletes its items; the book has no collection navigation
            // back to them.
            modelBuilder.Entity("Zalrator.Domain.Entities.LearningItem", b => {
                b.HasOne("Zalrator.Domain.Entities.LearningBook", "Book")
                    .WithMany()
                    .HasForeignKey("LBUid")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
                b.Navigation("Book");
            });

            // Course is a self-reference: a lesson's CourseUid names another lesson, whose
            // ChildLessons lists it. This and the publisher link are optional with no OnDelete
            // call, so EF clears the column on tracked dependents but the database does not, and
            // deleting a course or publisher whose lessons are not loaded fails while foreign keys
            // are enforced.
            modelBuilder.Entity("Zalrator.Domain.Entities.Lesson", b => {
                b.HasOne("Zalrator.Domain.Entities.Lesson", "Course")
                    .WithMany("ChildLessons")
                    .HasForeignKey("CourseUid");
                b.HasOne("Zalrator.Domain.Entities.Publisher", "Publisher")
                    .WithMany()
                    .HasForeignKey("PublisherId");
                b.Navigation("Course");
                b.Navigation("Publisher");
            });

            // Deleting a lesson deletes its access grants.
            modelBuilder.Entity("Zalrator.Domain.Entities.LessonAccess", b => {
                b.HasOne("Zalrator.Domain.Entities.Lesson", "Lesson")
                    .WithMany()
                    .HasForeignKey("LessonUid")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
                b.Navigation("Lesson");
            });

            // The lesson link is optional but cascading: an item with LessonUid NULL belongs to no
            // lesson, while deleting a lesson deletes the items that name it, and the sentence
            // set-null below then runs for items pointing at those.
            modelBuilder.Entity("Zalrator.Domain.Entities.LessonItem", b => {
                b.HasOne("Zalrator.Domain.Entities.Lesson", "Lesson")
                    .WithMany("Items")
                    .HasForeignKey("LessonUid")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
                // Sentence points at another item in the same table. SetNull is applied by the
                // database and by EF for tracked items, so deleting a sentence item keeps the
                // items that referred to it and clears their SentenceItemUid.
                b.HasOne("Zalrator.Domain.Entities.LessonItem", "Sentence")
                    .WithMany()
                    .HasForeignKey("SentenceItemUid")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
                b.Navigation("Lesson");
                b.Navigation("Sentence");
            });

            // A lesson share is deleted when either its lesson or its target friend row is
            // deleted, since both required links cascade.
            modelBuilder.Entity("Zalrator.Domain.Entities.LessonShare", b => {
                b.HasOne("Zalrator.Domain.Entities.Lesson", "Lesson")
                    .WithMany("Shares")
                    .HasForeignKey("LessonUid")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
                b.HasOne("Zalrator.Domain.Entities.Friend", "TargetUser")
                    .WithMany()
                    .HasForeignKey("TargetUserId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
                b.Navigation("Lesson");
                b.Navigation("TargetUser");
            });

            // Playlists nest through Parent and SubPlaylists. With no OnDelete call the optional
            // default applies, so deleting a playlist whose sub-playlists are not loaded in the
            // context is rejected by the database; one without sub-playlists takes its audio files
            // with it.
            modelBuilder.Entity("Zalrator.Domain.Entities.Playlist", b => {
                b.HasOne("Zalrator.Domain.Entities.Playlist", "Parent")
                    .WithMany("SubPlaylists")
                    .HasForeignKey("ParentId");
                b.Navigation("Parent");
            });

            // Deleting a publisher deletes its member rows, while lessons naming the publisher
            // fall under the optional default set in the lesson block.
            modelBuilder.Entity("Zalrator.Domain.Entities.PublisherMember", b => {
                b.HasOne("Zalrator.Domain.Entities.Publisher", "Publisher")
                    .WithMany("Members")
                    .HasForeignKey("PublisherId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
                b.Navigation("Publisher");
            });

            // Attempts and options both cascade from their question, so deleting a question
            // removes its attempts and options; since QuestionUid is optional, rows with it NULL
            // are untouched.
            modelBuilder.Entity("Zalrator.Domain.Entities.QuizAttempt", b => {
                b.HasOne("Zalrator.Domain.Entities.QuizQuestion", "Question")
                    .WithMany("Attempts")
                    .HasForeignKey("QuestionUid")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
                b.Navigation("Question");
            });

            // Options follow the same rule as attempts: an optional link that cascades on delete.
            modelBuilder.Entity("Zalrator.Domain.Entities.QuizOption", b => {
                b.HasOne("Zalrator.Domain.Entities.QuizQuestion", "Question")
                    .WithMany("Options")
                    .HasForeignKey("QuestionUid")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
                b.Navigation("Question");
            });

            // Session is optional with no OnDelete call, so the optional default applies: deleting
            // a session whose questions are not tracked is rejected by the database rather than
            // clearing or deleting the questions.
            modelBuilder.Entity("Zalrator.Domain.Entities.QuizQuestion", b => {
                b.HasOne("Zalrator.Domain.Entities.QuizSession", "Session")
                    .WithMany("Questions")
                    .HasForeignKey("SessionUid");
                b.Navigation("Session");
            });

            // Translations cascade from an optional lesson link: deleting a lesson deletes its
            // translations, while a translation with LessonUid NULL belongs to no lesson.
            modelBuilder.Entity("Zalrator.Domain.Entities.Translation", b => {
                b.HasOne("Zalrator.Domain.Entities.Lesson", "Lesson")
                    .WithMany()
                    .HasForeignKey("LessonUid")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
                b.Navigation("Lesson");
            });

            // Deleting a lesson deletes every user's link to it.
            modelBuilder.Entity("Zalrator.Domain.Entities.UserLessonLink", b => {
                b.HasOne("Zalrator.Domain.Entities.Lesson", "Lesson")
                    .WithMany()
                    .HasForeignKey("LessonUid")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
                b.Navigation("Lesson");
            });

            // Notes follow the optional default: deleting a lesson that still has untracked notes
            // is rejected by the database, unlike items, shares and translations, which cascade.
            modelBuilder.Entity("Zalrator.Domain.Entities.UserNote", b => {
                b.HasOne("Zalrator.Domain.Entities.Lesson", "Lesson")
                    .WithMany()
                    .HasForeignKey("LessonUid");
                b.Navigation("Lesson");
            });

            // Restrict makes a lexeme undeletable while any word sense points to it, and EF does
            // not change tracked senses either; senses, and forms in the next block, have to be
            // deleted or moved before their lexeme.
            modelBuilder.Entity("Zalrator.Domain.Entities.Word", b => {
                b.HasOne("Zalrator.Domain.Entities.WordLexeme", "Lexeme")
                    .WithMany("Senses")
                    .HasForeignKey("LexemeId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                    .IsRequired();
                b.Navigation("Lexeme");
            });

            modelBuilder.Entity("Zalrator.Domain.Entities.WordForm", b => {
                b.HasOne("Zalrator.Domain.Entities.WordLexeme", "Lexeme")
                    .WithMany("Forms")
                    .HasForeignKey("LexemeId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                    .IsRequired();
                b.Navigation("Lexeme");
            });

            // The word link is optional with the default behaviour, so a word that still has
            // phrases not loaded in the context cannot be deleted.
            modelBuilder.Entity("Zalrator.Domain.Entities.WordPhrase", b => {
                b.HasOne("Zalrator.Domain.Entities.Word", "Word")
                    .WithMany()
                    .HasForeignKey("WordId");
                b.Navigation("Word");
            });

            // Collection navigations on principal types are named here, after the relationships
            // above have created them; each name must match a WithMany in those relationships.
            modelBuilder.Entity("Zalrator.Domain.Entities.GrammarGroupRow", b => {
                b.Navigation("Examples");
            });

            modelBuilder.Entity("Zalrator.Domain.Entities.GrammarSet", b => {
                b.Navigation("Groups");
            });

            modelBuilder.Entity("Zalrator.Domain.Entities.LearningBook", b => {
                b.Navigation("Shares");
            });

            // Lesson's three collections come from the Course self-reference, the item link and
            // the share link above.
            modelBuilder.Entity("Zalrator.Domain.Entities.Lesson", b => {
                b.Navigation("ChildLessons");
                b.Navigation("Items");
                b.Navigation("Shares");
            });

            // Playlist holds both its files and its child playlists, from the two relationships
            // above.
            modelBuilder.Entity("Zalrator.Domain.Entities.Playlist", b => {
                b.Navigation("AudioFiles");
                b.Navigation("SubPlaylists");
            });

            modelBuilder.Entity("Zalrator.Domain.Entities.Publisher", b => {
                b.Navigation("Members");
            });

            modelBuilder.Entity("Zalrator.Domain.Entities.QuizQuestion", b => {
                b.Navigation("Attempts");
                b.Navigation("Options");
            });

            modelBuilder.Entity("Zalrator.Domain.Entities.QuizSession", b => {
                b.Navigation("Questions");
            });

            // Forms and Senses are the WithMany sides of the two restricted lexeme relationships.
            modelBuilder.Entity("Zalrator.Domain.Entities.WordLexeme", b => {
                b.Navigation("Forms");
                b.Navigation("Senses");
            });
#pragma warning restore 612, 618
        }
    }
}

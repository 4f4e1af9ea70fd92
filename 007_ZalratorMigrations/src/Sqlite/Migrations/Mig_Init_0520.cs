/*
 * Builds the whole SQLite schema of the local database and can tear it down again. Up creates each
 * table with its primary key and foreign keys inline, because SQLite cannot add a foreign key to
 * an existing table. Only after all tables exist does it add the secondary and unique indexes.
 * Down drops child tables before the tables they point at. String columns are declared with the
 * NOCASE collation, so keys, unique indexes and equality checks on them ignore ASCII letter case.
 * Following EF Core's SQLite mapping, dates, decimals, Guids and TimeSpans are stored as TEXT, and
 * booleans as INTEGER 0 or 1.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Zalrator.Migrations.Sqlite.Migrations
{
    /// <inheritdoc />
    public partial class Mig_Init_0520 : Migration
    {
        /// <summary>
        /// Creates every table, key and index that LocalDbContextModelSnapshot records, in dependency
        /// order: each table is created after the tables it points to.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Usage log keyed by a 36-character text Uid. AuCharged, AuComputed and CostUsd are
            // decimals held as TEXT, so any SQL comparison or ORDER BY on them compares strings:
            // "10.5" sorts before "9.0". CreatedAt is a DateTimeOffset, so its stored text carries
            // the offset as well. UserId and LessonUid are nullable and have no foreign key, so
            // the database does not check them against any other table.
            migrationBuilder.CreateTable(
                name: "ai_direct_usage_log",
                columns: table => new
                {
                    Uid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    AuCharged = table.Column<decimal>(type: "TEXT", nullable: false),
                    AuComputed = table.Column<decimal>(type: "TEXT", nullable: false),
                    Channel = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    ChargeApplied = table.Column<bool>(type: "INTEGER", nullable: false),
                    CostUsd = table.Column<decimal>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    Feature = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    LessonUid = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    MetaJson = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    Model = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    Provider = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    TokensIn = table.Column<int>(type: "INTEGER", nullable: false),
                    TokensOut = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE")
                },
                constraints: table =>
                {
                    // Uid is NOCASE, so the primary key treats two Uids that differ only in ASCII
                    // letter case as one key. An upper-case and a lower-case spelling of the same
                    // GUID string collide instead of making two rows.
                    table.PrimaryKey("PK_ai_direct_usage_log", x => x.Uid);
                });

            // Lookup table with an auto-assigned integer Id. The Sqlite:Autoincrement annotation
            // makes SQLite use AUTOINCREMENT, which keeps ids rising past the largest one ever
            // used, so an Id freed by a delete is not handed out again. CategoryID is a separate
            // text code with no unique index, so two rows may share a code. No foreign key links
            // lesson.CategoryID to this table.
            migrationBuilder.CreateTable(
                name: "category",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CategoryID = table.Column<string>(type: "TEXT", maxLength: 30, nullable: false, collation: "NOCASE"),
                    CategoryName = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Lang = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    OrderNo = table.Column<int>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // An INTEGER primary key becomes SQLite's rowid alias, so a lookup by Id goes
                    // straight to the row without a separate index.
                    table.PrimaryKey("PK_category", x => x.Id);
                });

            // One row per review event, keyed by HistoryUid. UserId, SourceTable, SourceId and
            // SourceRootId are all required here, while SourceRootId is nullable on srs_state. The
            // two composite indexes added later both lead with UserId and end with CreatedAt.
            // AnswerMs, PromptMs, DurationMs and Score may be null. The before and after state are
            // JSON text that the database does not parse.
            migrationBuilder.CreateTable(
                name: "flashcard_history",
                columns: table => new
                {
                    HistoryUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    AlgoVersion = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true, collation: "NOCASE"),
                    Algorithm = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true, collation: "NOCASE"),
                    AnswerMask = table.Column<int>(type: "INTEGER", nullable: false),
                    AnswerMs = table.Column<int>(type: "INTEGER", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    DurationMs = table.Column<int>(type: "INTEGER", nullable: true),
                    Grade = table.Column<int>(type: "INTEGER", nullable: false),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    PromptMask = table.Column<int>(type: "INTEGER", nullable: false),
                    PromptMs = table.Column<int>(type: "INTEGER", nullable: true),
                    Score = table.Column<double>(type: "REAL", nullable: true),
                    SessionType = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false, collation: "NOCASE"),
                    SourceId = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false, collation: "NOCASE"),
                    SourceRootId = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false, collation: "NOCASE"),
                    SourceTable = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    StateAfterJson = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    StateBeforeJson = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    UserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_flashcard_history", x => x.HistoryUid);
                });

            // Keyed by UserId, declared at most 10 characters. friend_link, learning_book_share
            // and lesson_share point at this key, so a friend row must exist before any of them
            // can name that user. SQLite does not enforce maxLength on TEXT columns, so the 10, 30
            // and 50 limits are recorded only in the model and longer values are still accepted.
            migrationBuilder.CreateTable(
                name: "friend",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    DisplayName = table.Column<string>(type: "TEXT", maxLength: 30, nullable: false, collation: "NOCASE"),
                    Email = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false, collation: "NOCASE"),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    TimeZoneId = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true, collation: "NOCASE"),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // With a NOCASE key, "ab12" and "AB12" name the same friend. SQLite compares
                    // foreign keys with the parent column's collation, so the references from
                    // friend_link and the share tables match either spelling.
                    table.PrimaryKey("PK_friend", x => x.UserId);
                });

            // Versioned grammar set per lesson. LessonUid is required but has no foreign key to
            // lesson. The unique index on LessonUid with Version, added later, allows one row per
            // lesson per version: (L1, 1) and (L1, 2) may coexist, but a second (L1, 1) fails.
            // Deleting a set removes its grammar_group_row rows by cascade.
            migrationBuilder.CreateTable(
                name: "grammar_set",
                columns: table => new
                {
                    GrammarSetId = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    BaseLang = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    LessonUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    Model = table.Column<string>(type: "TEXT", maxLength: 30, nullable: false, collation: "NOCASE"),
                    Version = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_grammar_set", x => x.GrammarSetId);
                });

            // Topic rows keyed by a text TopicId. grammar_unit rows hang off this key with cascade
            // delete, so removing a topic also removes its units in the same statement.
            migrationBuilder.CreateTable(
                name: "grammar_topic",
                columns: table => new
                {
                    TopicId = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    Description = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false, collation: "NOCASE"),
                    Language = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    Level = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    TopicTitle = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_grammar_topic", x => x.TopicId);
                });

            // Keyed by LBUid. learning_item points at it with cascade delete. learning_book_share
            // points at it through the nullable LearningBookLBUid column, without cascade.
            // IsArchived, IsDeleted and IsToDelete are three independent INTEGER flags, and the
            // schema puts no rule on how they combine. Visibility is an integer with no check
            // constraint, so any int value is accepted.
            migrationBuilder.CreateTable(
                name: "learning_book",
                columns: table => new
                {
                    LBUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    IsArchived = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDeleted = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    LangTarget = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true, collation: "NOCASE"),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true, collation: "NOCASE"),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedBy = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    UserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    Visibility = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_learning_book", x => x.LBUid);
                });

            // The only table here keyed by a Guid. The key is stored as TEXT with no collation
            // set, so comparisons use SQLite's default BINARY collation. Unlike the NOCASE text
            // keys elsewhere, an upper-case key does not match the same Guid written in lower
            // case. Rows written through EF Core use its single text form, but raw SQL must match
            // that case exactly.
            migrationBuilder.CreateTable(
                name: "lesson_artifact",
                columns: table => new
                {
                    ArtifactId = table.Column<Guid>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DataJson = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    HtmlBody = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    Lang = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false, collation: "NOCASE"),
                    LessonItemUid = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true, collation: "NOCASE"),
                    LessonUid = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false, collation: "NOCASE"),
                    MetadataJson = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    Type = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_lesson_artifact", x => x.ArtifactId);
                });

            // Links a lexeme key to a lesson or lesson item, with optional Start and End
            // positions. LessonUid, LessonItemUid and LexemeKey are nullable and carry no foreign
            // key. The later unique index on LessonUid and LexemeKey keeps one row per key per
            // lesson only while both values are non-null. SQLite treats NULLs as distinct in
            // unique indexes, so rows with a null LessonUid never collide.
            migrationBuilder.CreateTable(
                name: "lesson_item_lexeme",
                columns: table => new
                {
                    Uid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    End = table.Column<int>(type: "INTEGER", nullable: true),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    LessonItemUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true, collation: "NOCASE"),
                    LessonUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true, collation: "NOCASE"),
                    LexemeKey = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true, collation: "NOCASE"),
                    Start = table.Column<int>(type: "INTEGER", nullable: true),
                    Surface = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UploadedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_lesson_item_lexeme", x => x.Uid);
                });

            // Per-user grade on a lexeme key; DueAt, Reps and Lapses are all nullable. The later
            // unique index on UserId with LexemeKey allows one row per user and key, compared
            // without ASCII case. Both columns are nullable, so a row with a null in either one is
            // exempt from that limit.
            migrationBuilder.CreateTable(
                name: "lexeme_grade",
                columns: table => new
                {
                    Uid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DueAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Grade = table.Column<int>(type: "INTEGER", nullable: false),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    Lapses = table.Column<int>(type: "INTEGER", nullable: true),
                    LexemeKey = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true, collation: "NOCASE"),
                    Reps = table.Column<int>(type: "INTEGER", nullable: true),
                    SourceHint = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UploadedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_lexeme_grade", x => x.Uid);
                });

            // Tree of playlists. ParentId points back into this same table, and a null ParentId
            // marks a top-level playlist. Id is an AUTOINCREMENT rowid, so a parent's Id is never
            // recycled for a new playlist after the parent is deleted.
            migrationBuilder.CreateTable(
                name: "playlist",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ParentId = table.Column<int>(type: "INTEGER", nullable: true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_playlist", x => x.Id);
                    // No onDelete is given, so the default NoAction applies. With SQLite foreign
                    // key enforcement on, deleting a playlist that still has child playlists fails
                    // at the end of the statement. Children must be deleted or moved to another
                    // parent first.
                    table.ForeignKey(
                        name: "FK_playlist_playlist_ParentId",
                        column: x => x.ParentId,
                        principalTable: "playlist",
                        principalColumn: "Id");
                });

            // Keyed by a short text PublisherId. Unlike most tables, CreatedAt and UpdatedAt are
            // nullable here. publisher_member rows are removed with a publisher by cascade.
            // lesson.PublisherId has no delete action, so a publisher that still has lessons
            // cannot be deleted while foreign key enforcement is on.
            migrationBuilder.CreateTable(
                name: "publisher",
                columns: table => new
                {
                    PublisherId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    Memo = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true, collation: "NOCASE"),
                    Name = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UploadedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_publisher", x => x.PublisherId);
                });

            // Header row for a quiz. SourceIdsJson keeps the source ids as a JSON string the
            // database does not look inside. quiz_question rows reference a session through a
            // nullable SessionUid with no cascade, so a session that still has questions cannot be
            // deleted while enforcement is on.
            migrationBuilder.CreateTable(
                name: "quiz_session",
                columns: table => new
                {
                    SessionUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    SourceIdsJson = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    SourceType = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false, collation: "NOCASE"),
                    Title = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true, collation: "NOCASE"),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_quiz_session", x => x.SessionUid);
                });

            // Another AUTOINCREMENT lookup table, shaped like category. RoleID is nullable and not
            // unique. lesson.RoleID has no foreign key to it, so the database does not link the
            // two.
            migrationBuilder.CreateTable(
                name: "role",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Lang = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    OrderNo = table.Column<int>(type: "INTEGER", nullable: false),
                    RoleID = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true, collation: "NOCASE"),
                    RoleName = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_role", x => x.Id);
                });

            // All columns except SyncedAt are required. DedupKey gets its own unique index later,
            // so a second save with the same key, ignoring ASCII case, fails with a constraint
            // error instead of adding a row. SyncedAt and UpdatedAt each get a plain index, so a
            // query for unsynced or recently changed rows can avoid a full scan.
            migrationBuilder.CreateTable(
                name: "saved_sense_local",
                columns: table => new
                {
                    Uid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DedupKey = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    Definition = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false, collation: "NOCASE"),
                    LangNative = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    LangTarget = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    Lemma = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    LessonUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    LexemeKey = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    Meaning = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    PartOfSpeech = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false, collation: "NOCASE"),
                    SenseIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    SenseJson = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    SenseKey = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    SentenceLessonItemUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    Surface = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_saved_sense_local", x => x.Uid);
                });

            // One settings row per user, keyed by UserId. No default values are declared for the
            // round limits, RequestRetention, RoundTo or SameDayMinMinutes, so an INSERT that
            // omits any of these NOT NULL columns fails. RequestRetention is a REAL double, and
            // nothing in the schema bounds its range.
            migrationBuilder.CreateTable(
                name: "srs_setting",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    MaxNewCardsPerRound = table.Column<int>(type: "INTEGER", nullable: false),
                    MaxReviewCardsPerRound = table.Column<int>(type: "INTEGER", nullable: false),
                    RequestRetention = table.Column<double>(type: "REAL", nullable: false),
                    RoundTo = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    SameDayMinMinutes = table.Column<int>(type: "INTEGER", nullable: false),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_srs_setting", x => x.UserId);
                });

            // Scheduling state, identified by the six columns of the unique index added later:
            // user, source table, source root, source id, PromptMask and AnswerMask. One source
            // row can therefore hold one state per distinct mask pair: masks (1,2) and (2,1) are
            // two separate rows. Difficulty, Stability and Interval are required, while DueAt and
            // LastReviewedAt may be null. FsrsJson is text the database does not parse.
            migrationBuilder.CreateTable(
                name: "srs_state",
                columns: table => new
                {
                    SrsUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    AnswerMask = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Difficulty = table.Column<double>(type: "REAL", nullable: false),
                    DueAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    FsrsJson = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    FsrsState = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false, collation: "NOCASE"),
                    Interval = table.Column<int>(type: "INTEGER", nullable: false),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    Lapses = table.Column<int>(type: "INTEGER", nullable: false),
                    LastGrade = table.Column<int>(type: "INTEGER", nullable: true),
                    LastReviewedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    LexemeKey = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true, collation: "NOCASE"),
                    PromptMask = table.Column<int>(type: "INTEGER", nullable: false),
                    Reps = table.Column<int>(type: "INTEGER", nullable: false),
                    SourceId = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false, collation: "NOCASE"),
                    SourceRootId = table.Column<string>(type: "TEXT", maxLength: 128, nullable: true, collation: "NOCASE"),
                    SourceTable = table.Column<string>(type: "TEXT", maxLength: 30, nullable: false, collation: "NOCASE"),
                    Stability = table.Column<double>(type: "REAL", nullable: false),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_srs_state", x => x.SrsUid);
                });

            // Outgoing work queue. QueueUid is an AUTOINCREMENT integer, so each new row gets a
            // larger QueueUid than any row before it, and ordering by QueueUid gives insertion
            // order. RetryCount is required and LastTriedAt is nullable. EntityName and EntityKey
            // have no index, so looking up queued work for one entity scans the table.
            migrationBuilder.CreateTable(
                name: "sync_queue",
                columns: table => new
                {
                    QueueUid = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ActionType = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    EntityKey = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    EntityName = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    LastTriedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    PayloadJson = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    RetryCount = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_sync_queue", x => x.QueueUid);
                });

            // Holds one LastSyncedAt value per entity name and scope key. That pair forms the
            // composite primary key below, so the table has no surrogate id.
            migrationBuilder.CreateTable(
                name: "sync_state",
                columns: table => new
                {
                    EntityName = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    ScopeKey = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    LastSyncedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Both key columns are NOCASE, so writing ("Lesson", "u1") after ("lesson",
                    // "U1") hits the same key. A second plain INSERT of such a pair fails, so
                    // changes to an existing pair must go through an update.
                    table.PrimaryKey("PK_sync_state", x => new { x.EntityName, x.ScopeKey });
                });

            // Cache keyed by CacheKey, declared up to 64 characters. HitCount and LastHitAt are
            // required, so a new row must supply both. FromLang, ToLang and Provider are stored
            // beside the key but are not part of it, so CacheKey alone decides which row a lookup
            // finds.
            migrationBuilder.CreateTable(
                name: "translated_text_cache",
                columns: table => new
                {
                    CacheKey = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    FromLang = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false, collation: "NOCASE"),
                    HitCount = table.Column<int>(type: "INTEGER", nullable: false),
                    LastHitAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Model = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true, collation: "NOCASE"),
                    Provider = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false, collation: "NOCASE"),
                    SourceText = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    ToLang = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false, collation: "NOCASE"),
                    TranslatedText = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_translated_text_cache", x => x.CacheKey);
                });

            // Per-user language flags, keyed by Uid. The later index on UserId and Language is not
            // unique, so a user may hold more than one row for the same language. IsNative,
            // IsTarget, IsGood and IsActive are independent flags with no constraint between them.
            migrationBuilder.CreateTable(
                name: "user_language",
                columns: table => new
                {
                    Uid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsGood = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsNative = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsTarget = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    Language = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    LastUsedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_user_language", x => x.Uid);
                });

            // Folder tree for lessons. ParentFolderUid names a parent folder but has no foreign
            // key, so the database does not check that the parent exists. UserId and FolderTitle
            // have no declared length, and user_lesson_link.FolderUid is not tied to this table by
            // any constraint.
            migrationBuilder.CreateTable(
                name: "user_lesson_folder",
                columns: table => new
                {
                    FolderUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FolderTitle = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    ParentFolderUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true, collation: "NOCASE"),
                    SortOrder = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_user_lesson_folder", x => x.FolderUid);
                });

            // Per-user override of native chunk text for one lesson item and translation language.
            // RowVersion is marked as a row version, but SQLite has no automatic row version type,
            // so at the database level it is just a nullable BLOB. IsToDelete and DeletedAt are
            // ordinary columns; nothing in the schema removes rows based on them.
            migrationBuilder.CreateTable(
                name: "user_native_chunks_override",
                columns: table => new
                {
                    RowUid = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    DeletedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    LessonItemUid = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    LessonUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    NativeChunks = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    RowVersion = table.Column<byte[]>(type: "BLOB", rowVersion: true, nullable: true),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    TransLang = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE")
                },
                constraints: table =>
                {
                    // RowUid here has no declared length, unlike the 36 declared on
                    // user_native_override. SQLite enforces neither limit.
                    table.PrimaryKey("PK_user_native_chunks_override", x => x.RowUid);
                });

            // Same shape as user_native_chunks_override, but Native is required and RowUid,
            // LessonItemUid and UserId carry declared lengths. The later unique index on UserId,
            // LessonItemUid and TransLang keeps one override per user, item and language. All
            // three columns are required, so no null row escapes that limit.
            migrationBuilder.CreateTable(
                name: "user_native_override",
                columns: table => new
                {
                    RowUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    DeletedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    LessonItemUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    LessonUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    Native = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    RowVersion = table.Column<byte[]>(type: "BLOB", rowVersion: true, nullable: true),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    TransLang = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_user_native_override", x => x.RowUid);
                });

            // Unlike the two native override tables, it has no TransLang column. Its unique index
            // covers only UserId and LessonItemUid, so a user keeps one target-chunks override per
            // lesson item, whatever the language.
            migrationBuilder.CreateTable(
                name: "user_target_chunks_override",
                columns: table => new
                {
                    RowUid = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    DeletedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    LessonItemUid = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    LessonUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    RowVersion = table.Column<byte[]>(type: "BLOB", rowVersion: true, nullable: true),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    TargetChunks = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_user_target_chunks_override", x => x.RowUid);
                });

            // Root of the word tables. word and word_form both reference LexemeId with Restrict,
            // so a lexeme can only be deleted after its words and forms are gone. The unique index
            // on LangTarget and Lemma allows one lexeme per lemma and language under NOCASE:
            // ("en","Run") and ("EN","run") collide, while non-ASCII pairs such as "É" and "é"
            // stay distinct.
            migrationBuilder.CreateTable(
                name: "word_lexeme",
                columns: table => new
                {
                    LexemeId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    LangTarget = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false, collation: "NOCASE"),
                    Lemma = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false, collation: "NOCASE"),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_word_lexeme", x => x.LexemeId);
                });

            // Example sentences for a word. WordId is required but has no foreign key, so it is
            // not checked against word. The unique index over WordId, LangTarget, LangNative,
            // SenseIndex and Sentence blocks repeating a sentence for the same word and sense.
            // LangTarget and LangNative are nullable, though, so rows with a null in either are
            // never treated as duplicates. The maxLength on the INTEGER Source column has no
            // effect in SQLite.
            migrationBuilder.CreateTable(
                name: "word_sentence",
                columns: table => new
                {
                    SentenceUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    LangNative = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    LangTarget = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    Level = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    SenseIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    Sentence = table.Column<string>(type: "TEXT", maxLength: 300, nullable: false, collation: "NOCASE"),
                    Source = table.Column<int>(type: "INTEGER", maxLength: 10, nullable: true),
                    SourceId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true, collation: "NOCASE"),
                    SourceTable = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Translation = table.Column<string>(type: "TEXT", maxLength: 300, nullable: true, collation: "NOCASE"),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    WordId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_word_sentence", x => x.SentenceUid);
                });

            // Directed link between two friend rows: RequesterUserId and AddresseeUserId both
            // reference friend.UserId and are both required. BlockedByUserId is declared 36 long
            // and has no foreign key. Status is a plain integer with no check constraint.
            migrationBuilder.CreateTable(
                name: "friend_link",
                columns: table => new
                {
                    LinkUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    AddresseeUserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    RequesterUserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    BlockedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    BlockedByUserId = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true, collation: "NOCASE"),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    Note = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    RequestedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    RespondedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_friend_link", x => x.LinkUid);
                    // Neither link foreign key sets onDelete, so deleting a friend that still
                    // appears as requester or addressee in any link fails while enforcement is on;
                    // those links must go first. The standalone AddresseeUserId index created
                    // later serves the lookups this check needs.
                    table.ForeignKey(
                        name: "FK_friend_link_friend_AddresseeUserId",
                        column: x => x.AddresseeUserId,
                        principalTable: "friend",
                        principalColumn: "UserId");
                    // The requester side needs no index of its own. The unique index on
                    // RequesterUserId and AddresseeUserId leads with RequesterUserId, so it serves
                    // lookups on that column.
                    table.ForeignKey(
                        name: "FK_friend_link_friend_RequesterUserId",
                        column: x => x.RequesterUserId,
                        principalTable: "friend",
                        principalColumn: "UserId");
                });

            // Groups inside a grammar set. GrammarSetId is required and cascades from grammar_set.
            // The unique index on GrammarSetId with GroupKey keeps group keys unique within one
            // set while letting different sets reuse a key, such as "g1" in both S1 and S2.
            // HtmlBody, Summary, WhyGrouped and NoTranslateTermsJson are all required text.
            migrationBuilder.CreateTable(
                name: "grammar_group_row",
                columns: table => new
                {
                    GrammarGroupId = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    GrammarSetId = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    GroupKey = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    HtmlBody = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    Level = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false, collation: "NOCASE"),
                    NoTranslateTermsJson = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    Summary = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    Title = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    TopicKey = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    WhyGrouped = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_grammar_group_row", x => x.GrammarGroupId);
                    // Cascade chain: deleting a grammar_set removes its groups, and each removed
                    // group removes its grammar_example_row rows through that table's own cascade.
                    // One delete clears two levels.
                    table.ForeignKey(
                        name: "FK_grammar_group_row_grammar_set_GrammarSetId",
                        column: x => x.GrammarSetId,
                        principalTable: "grammar_set",
                        principalColumn: "GrammarSetId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Units under a grammar topic. Its text columns carry no maxLength at all, unlike
            // grammar_topic. InUse is stored as text, not as an INTEGER flag.
            migrationBuilder.CreateTable(
                name: "grammar_unit",
                columns: table => new
                {
                    UnitID = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    TopicId = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    Grammar = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    InUse = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    Language = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    Level = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    Unit = table.Column<int>(type: "INTEGER", nullable: false),
                    UnitTitle = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedBy = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_grammar_unit", x => x.UnitID);
                    // Cascade from grammar_topic: deleting a topic deletes its units in the same
                    // statement. The later TopicId index lets that cascade find them without a
                    // scan.
                    table.ForeignKey(
                        name: "FK_grammar_unit_grammar_topic_TopicId",
                        column: x => x.TopicId,
                        principalTable: "grammar_topic",
                        principalColumn: "TopicId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Share of a learning book with a friend, with two book columns. LBUid is required but
            // has no constraint. The nullable LearningBookLBUid carries the foreign key to
            // learning_book. The database links a share to its book only when LearningBookLBUid is
            // set.
            migrationBuilder.CreateTable(
                name: "learning_book_share",
                columns: table => new
                {
                    ShareUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    TargetUserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    LBUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    LearningBookLBUid = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    OwnerUserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_learning_book_share", x => x.ShareUid);
                    // Cascade from friend: removing the target friend removes every share made to
                    // that user.
                    table.ForeignKey(
                        name: "FK_learning_book_share_friend_TargetUserId",
                        column: x => x.TargetUserId,
                        principalTable: "friend",
                        principalColumn: "UserId",
                        onDelete: ReferentialAction.Cascade);
                    // No delete action, so while enforcement is on, a learning_book cannot be
                    // deleted while any share still sets LearningBookLBUid to it. A share with a
                    // null LearningBookLBUid blocks nothing.
                    table.ForeignKey(
                        name: "FK_learning_book_share_learning_book_LearningBookLBUid",
                        column: x => x.LearningBookLBUid,
                        principalTable: "learning_book",
                        principalColumn: "LBUid");
                });

            // Item in a learning book; LBUid is required and cascades from learning_book. Three
            // composite indexes lead with UserId and TargetLang. The unique one over UserId,
            // TargetLang, LBUid, SourceTable and SourceId keeps one item per source row per book,
            // user and language. Only LBUid is non-null among those columns, so the limit holds
            // only for rows where the other four are all set.
            migrationBuilder.CreateTable(
                name: "learning_item",
                columns: table => new
                {
                    LearningItemUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    LBUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    HasQuiz = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsArchived = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    SourceId = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true, collation: "NOCASE"),
                    SourceTable = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true, collation: "NOCASE"),
                    SourceType = table.Column<int>(type: "INTEGER", nullable: false),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    TargetLang = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedBy = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    UserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_learning_item", x => x.LearningItemUid);
                    // Deleting a learning_book deletes every learning_item whose LBUid matches it
                    // under NOCASE. The single-column LBUid index created later serves this
                    // cascade.
                    table.ForeignKey(
                        name: "FK_learning_item_learning_book_LBUid",
                        column: x => x.LBUid,
                        principalTable: "learning_book",
                        principalColumn: "LBUid",
                        onDelete: ReferentialAction.Cascade);
                });

            // Audio file rows under a playlist. PlaylistId is required, so every file belongs to
            // exactly one playlist. Duration is a TimeSpan stored as TEXT. FilePath is declared up
            // to 200 characters, a limit SQLite does not enforce.
            migrationBuilder.CreateTable(
                name: "audio_file_item",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PlaylistId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Duration = table.Column<TimeSpan>(type: "TEXT", nullable: false),
                    FilePath = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false, collation: "NOCASE"),
                    Name = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_audio_file_item", x => x.Id);
                    // Cascade from playlist: deleting a playlist removes its files. The playlist's
                    // self reference has no delete action, though, so a playlist with child
                    // playlists still cannot be deleted.
                    table.ForeignKey(
                        name: "FK_audio_file_item_playlist_PlaylistId",
                        column: x => x.PlaylistId,
                        principalTable: "playlist",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Central table that the access, item, share, translation, link and note tables point
            // at. CourseUid points back at another lesson row and PublisherId at publisher; both
            // are nullable. CategoryID, RoleID and OwnerId are plain text with no foreign key.
            // LessonType and Visibility are integers with no check constraint, and the maxLength
            // on the INTEGER Length column has no effect in SQLite.
            migrationBuilder.CreateTable(
                name: "lesson",
                columns: table => new
                {
                    LessonUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    CourseUid = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    PublisherId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    Auditor = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    CategoryID = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    CoverImg = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    Duration = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    Hashtags = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    LangTarget = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    Length = table.Column<int>(type: "INTEGER", maxLength: 10, nullable: true),
                    LessonCode = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true, collation: "NOCASE"),
                    LessonNo = table.Column<int>(type: "INTEGER", nullable: false),
                    LessonTitle = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false, collation: "NOCASE"),
                    LessonType = table.Column<int>(type: "INTEGER", nullable: false),
                    Level = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    LikeCount = table.Column<int>(type: "INTEGER", nullable: false),
                    Memo = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    OwnerId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    RoleID = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    SourceUrl = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true, collation: "NOCASE"),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    UploadedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    VideoId = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true, collation: "NOCASE"),
                    Visibility = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_lesson", x => x.LessonUid);
                    // Self reference with no delete action. While enforcement is on, a lesson that
                    // other lessons name in CourseUid cannot be deleted until those rows clear or
                    // change that value.
                    table.ForeignKey(
                        name: "FK_lesson_lesson_CourseUid",
                        column: x => x.CourseUid,
                        principalTable: "lesson",
                        principalColumn: "LessonUid");
                    // No delete action, so a publisher still named by any lesson cannot be
                    // deleted. A null PublisherId leaves the lesson unattached and is not checked.
                    table.ForeignKey(
                        name: "FK_lesson_publisher_PublisherId",
                        column: x => x.PublisherId,
                        principalTable: "publisher",
                        principalColumn: "PublisherId");
                });

            // Membership of a user in a publisher, with Role stored as an integer. The unique
            // index ux_publisher_member_publisher_user on PublisherId and UserId stops the same
            // user being added twice to one publisher. Because it leads with PublisherId, it also
            // serves the foreign key below without a separate index.
            migrationBuilder.CreateTable(
                name: "publisher_member",
                columns: table => new
                {
                    Uid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    PublisherId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    Role = table.Column<int>(type: "INTEGER", nullable: false),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UploadedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_publisher_member", x => x.Uid);
                    // Cascade: deleting a publisher deletes its members in the same statement.
                    // This does not lift the block from lessons that still point at the publisher.
                    table.ForeignKey(
                        name: "FK_publisher_member_publisher_PublisherId",
                        column: x => x.PublisherId,
                        principalTable: "publisher",
                        principalColumn: "PublisherId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Question rows, optionally tied to a session. CorrectIndex is a plain integer, and
            // the schema does not link it to any quiz_option row. The unique index on Origin with
            // OriginId stops duplicate questions from one origin. Both columns are nullable, so
            // questions with either value null are never treated as duplicates.
            migrationBuilder.CreateTable(
                name: "quiz_question",
                columns: table => new
                {
                    QuestionUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    SessionUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true, collation: "NOCASE"),
                    CorrectIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Difficulty = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true, collation: "NOCASE"),
                    ExplanationHtml = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    Origin = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true, collation: "NOCASE"),
                    OriginId = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true, collation: "NOCASE"),
                    SentenceItemUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true, collation: "NOCASE"),
                    SourceId = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true, collation: "NOCASE"),
                    SourceTable = table.Column<string>(type: "TEXT", maxLength: 30, nullable: true, collation: "NOCASE"),
                    StemHtml = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    TagsJson = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    Type = table.Column<string>(type: "TEXT", maxLength: 30, nullable: true, collation: "NOCASE"),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_quiz_question", x => x.QuestionUid);
                    // The column is nullable and has no delete action. A question with a null
                    // SessionUid is allowed, and a session that still has questions cannot be
                    // deleted while enforcement is on.
                    table.ForeignKey(
                        name: "FK_quiz_question_quiz_session_SessionUid",
                        column: x => x.SessionUid,
                        principalTable: "quiz_session",
                        principalColumn: "SessionUid");
                });

            // Word entries, each required to belong to one word_lexeme through LexemeId.
            // Confidence is a decimal stored as TEXT. SenseIndex and Source are nullable. The
            // non-unique index on LexemeId, Source, SenseIndex and LangTarget speeds lookups that
            // select a lexeme and then narrow by source and sense. Because it leads with LexemeId,
            // it also serves the foreign key below.
            migrationBuilder.CreateTable(
                name: "word",
                columns: table => new
                {
                    WordId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false, collation: "NOCASE"),
                    LexemeId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false, collation: "NOCASE"),
                    Confidence = table.Column<decimal>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    Definition = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true, collation: "NOCASE"),
                    Example = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true, collation: "NOCASE"),
                    ExampleTranslated = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true, collation: "NOCASE"),
                    IPA = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true, collation: "NOCASE"),
                    IPA2 = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true, collation: "NOCASE"),
                    IPA3 = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true, collation: "NOCASE"),
                    ImagePath = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true, collation: "NOCASE"),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsVerified = table.Column<bool>(type: "INTEGER", nullable: false),
                    LangNative = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    LangTarget = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    Lemma = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false, collation: "NOCASE"),
                    Level = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    LookupJson = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    NativeMeaning = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true, collation: "NOCASE"),
                    PartOfSpeech = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true, collation: "NOCASE"),
                    Provider = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true, collation: "NOCASE"),
                    SenseIndex = table.Column<int>(type: "INTEGER", nullable: true),
                    Source = table.Column<int>(type: "INTEGER", maxLength: 10, nullable: true),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    UploadedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_word", x => x.WordId);
                    // Restrict is checked at once rather than at the end of the statement as
                    // NoAction is. A word_lexeme delete therefore fails as soon as it reaches a
                    // lexeme that any word still references.
                    table.ForeignKey(
                        name: "FK_word_word_lexeme_LexemeId",
                        column: x => x.LexemeId,
                        principalTable: "word_lexeme",
                        principalColumn: "LexemeId",
                        onDelete: ReferentialAction.Restrict);
                });

            // Variant forms of a lexeme. Unlike most tables here, CreatedBy, UpdatedBy, Note and
            // Tense are required. The unique index on FormTextNorm and LangTarget makes a
            // normalized form unique per language across all lexemes, so two lexemes in one
            // language cannot both list the same normalized form text.
            migrationBuilder.CreateTable(
                name: "word_form",
                columns: table => new
                {
                    FormId = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    LexemeId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    FormText = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    FormTextNorm = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    LangTarget = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    Note = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    Source = table.Column<int>(type: "INTEGER", maxLength: 10, nullable: true),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Tense = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false, collation: "NOCASE"),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_word_form", x => x.FormId);
                    // Restrict, as on word: a lexeme must lose its forms before it can be deleted.
                    table.ForeignKey(
                        name: "FK_word_form_word_lexeme_LexemeId",
                        column: x => x.LexemeId,
                        principalTable: "word_lexeme",
                        principalColumn: "LexemeId",
                        onDelete: ReferentialAction.Restrict);
                });

            // Example rows under a grammar group. Each names a SentenceItemUid that has no foreign
            // key. GrammarGroupId is required, cascades from grammar_group_row and gets its own
            // index later.
            migrationBuilder.CreateTable(
                name: "grammar_example_row",
                columns: table => new
                {
                    GrammarExampleId = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    GrammarGroupId = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Note = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    SentenceItemUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    Snippet = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_grammar_example_row", x => x.GrammarExampleId);
                    table.ForeignKey(
                        name: "FK_grammar_example_row_grammar_group_row_GrammarGroupId",
                        column: x => x.GrammarGroupId,
                        principalTable: "grammar_group_row",
                        principalColumn: "GrammarGroupId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Access grants on a lesson. The unique index ux_lesson_access_lesson_user_type allows
            // one grant per lesson, grantee and AccessType, so one user can hold two grants on a
            // lesson only if their AccessType values differ. GrantedByUserId and GrantedToUserId
            // are required but have no foreign keys. ExpiresAt is nullable, and the schema takes
            // no action on it.
            migrationBuilder.CreateTable(
                name: "lesson_access",
                columns: table => new
                {
                    AccessUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    LessonUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    AccessType = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ExpiresAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    GrantedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    GrantedByUserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    GrantedToUserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    Note = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true, collation: "NOCASE"),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UploadedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_lesson_access", x => x.AccessUid);
                    // Cascade from lesson: grants are deleted along with the lesson they cover.
                    // The leading LessonUid column of the unique index serves this lookup.
                    table.ForeignKey(
                        name: "FK_lesson_access_lesson_LessonUid",
                        column: x => x.LessonUid,
                        principalTable: "lesson",
                        principalColumn: "LessonUid",
                        onDelete: ReferentialAction.Cascade);
                });

            // Items of a lesson. LessonUid is nullable, so an item can exist without a lesson.
            // SentenceItemUid can point at another item in this same table. SourceId, SourceTable,
            // Speaker, TargetChunks, TargetVoice and Timeline are required, so an insert must
            // supply them, though NOT NULL still accepts an empty string.
            migrationBuilder.CreateTable(
                name: "lesson_item",
                columns: table => new
                {
                    LessonItemUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    LessonUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true, collation: "NOCASE"),
                    SentenceItemUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true, collation: "NOCASE"),
                    AudioPath = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    ImagePath = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true, collation: "NOCASE"),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    ItemType = table.Column<int>(type: "INTEGER", nullable: false),
                    Lemma = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true, collation: "NOCASE"),
                    Level = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    OrderNo = table.Column<int>(type: "INTEGER", nullable: false),
                    OwnerId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    PhraseType = table.Column<int>(type: "INTEGER", nullable: false),
                    PronunciationType = table.Column<int>(type: "INTEGER", nullable: false),
                    SourceId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false, collation: "NOCASE"),
                    SourceTable = table.Column<string>(type: "TEXT", maxLength: 30, nullable: false, collation: "NOCASE"),
                    Speaker = table.Column<string>(type: "TEXT", maxLength: 30, nullable: false, collation: "NOCASE"),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    TargetChunks = table.Column<string>(type: "TEXT", maxLength: 500, nullable: false, collation: "NOCASE"),
                    TargetVoice = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false, collation: "NOCASE"),
                    Timeline = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    UploadedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_lesson_item", x => x.LessonItemUid);
                    // Cascade from lesson: deleting a lesson removes all its items. Any item
                    // elsewhere that named one of those items as its sentence item then falls
                    // under the SetNull rule below.
                    table.ForeignKey(
                        name: "FK_lesson_item_lesson_LessonUid",
                        column: x => x.LessonUid,
                        principalTable: "lesson",
                        principalColumn: "LessonUid",
                        onDelete: ReferentialAction.Cascade);
                    // SetNull: when the item named by SentenceItemUid is deleted, SQLite sets this
                    // column to null on every item that pointed at it instead of deleting those
                    // items. For example, deleting item S leaves items A and B, which named S, in
                    // place with a null SentenceItemUid.
                    table.ForeignKey(
                        name: "FK_lesson_item_lesson_item_SentenceItemUid",
                        column: x => x.SentenceItemUid,
                        principalTable: "lesson_item",
                        principalColumn: "LessonItemUid",
                        onDelete: ReferentialAction.SetNull);
                });

            // Share of a lesson with a friend. The unique index on LessonUid with TargetUserId
            // stops sharing one lesson twice with the same user. OwnerUserId is not part of that
            // index and has no foreign key.
            migrationBuilder.CreateTable(
                name: "lesson_share",
                columns: table => new
                {
                    ShareUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    LessonUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    TargetUserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    OwnerUserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_lesson_share", x => x.ShareUid);
                    table.ForeignKey(
                        name: "FK_lesson_share_friend_TargetUserId",
                        column: x => x.TargetUserId,
                        principalTable: "friend",
                        principalColumn: "UserId",
                        onDelete: ReferentialAction.Cascade);
                    // Both foreign keys of this table cascade, so a share row is removed when
                    // either its lesson or its target friend is deleted.
                    table.ForeignKey(
                        name: "FK_lesson_share_lesson_LessonUid",
                        column: x => x.LessonUid,
                        principalTable: "lesson",
                        principalColumn: "LessonUid",
                        onDelete: ReferentialAction.Cascade);
                });

            // Stored translation of one field of one source row. The unique index on SourceTable,
            // SourceField, SourceUid and TransLang allows one row per field per language: a second
            // insert for the Title of lesson L in "fr" fails rather than adding a row. All four
            // columns are required, so no null gap weakens that limit. SourceHash, SourceValue and
            // TranslationText are required text.
            migrationBuilder.CreateTable(
                name: "translation",
                columns: table => new
                {
                    TranslationUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    LessonUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true, collation: "NOCASE"),
                    AutoTranslated = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    IsApproved = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsHtml = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    Model = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true, collation: "NOCASE"),
                    NativeVoice = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, collation: "NOCASE"),
                    SourceField = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    SourceHash = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false, collation: "NOCASE"),
                    SourceKey = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true, collation: "NOCASE"),
                    SourceLang = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    SourceTable = table.Column<string>(type: "TEXT", maxLength: 30, nullable: false, collation: "NOCASE"),
                    SourceUid = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false, collation: "NOCASE"),
                    SourceValue = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    TransLang = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    TranslationText = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    UploadedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Vendor = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    Version = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_translation", x => x.TranslationUid);
                    // LessonUid is optional and cascades. Translations tied to a lesson are
                    // deleted with it, while rows with a null LessonUid are untouched by lesson
                    // deletes.
                    table.ForeignKey(
                        name: "FK_translation_lesson_LessonUid",
                        column: x => x.LessonUid,
                        principalTable: "lesson",
                        principalColumn: "LessonUid",
                        onDelete: ReferentialAction.Cascade);
                });

            // Per-user link to a lesson, with a pin flag, a last-opened time and an optional
            // FolderUid that has no foreign key. The unique index on UserId with LessonUid keeps
            // one link per user per lesson. As on the override tables, RowVersion is a plain
            // nullable BLOB at the SQLite level.
            migrationBuilder.CreateTable(
                name: "user_lesson_link",
                columns: table => new
                {
                    LinkUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    LessonUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FolderUid = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    IsPinned = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    LastOpenedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    RowVersion = table.Column<byte[]>(type: "BLOB", rowVersion: true, nullable: true),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_user_lesson_link", x => x.LinkUid);
                    // Cascade from lesson: deleting a lesson removes every user's link to it. The
                    // unique index leads with UserId, so the separate LessonUid index serves this
                    // cascade.
                    table.ForeignKey(
                        name: "FK_user_lesson_link_lesson_LessonUid",
                        column: x => x.LessonUid,
                        principalTable: "lesson",
                        principalColumn: "LessonUid",
                        onDelete: ReferentialAction.Cascade);
                });

            // Note attached to a source row, with an optional LessonUid. The unique index on
            // SourceTable, SourceUid and CreatedBy allows one note per creator per source row. All
            // three columns are required, so the limit has no null gaps. DeltaJson, HtmlSanitized
            // and TextIndex are required text.
            migrationBuilder.CreateTable(
                name: "user_note",
                columns: table => new
                {
                    NoteUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    LessonUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    DeltaJson = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    HtmlSanitized = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    LangNative = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    SourceTable = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false, collation: "NOCASE"),
                    SourceUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    TextIndex = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    Title = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true, collation: "NOCASE"),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    UserId = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_user_note", x => x.NoteUid);
                    // The column is nullable and has no delete action. While enforcement is on, a
                    // note with a lesson set blocks that lesson's delete, unlike the items, shares
                    // and links, which cascade. A note with a null LessonUid blocks nothing.
                    table.ForeignKey(
                        name: "FK_user_note_lesson_LessonUid",
                        column: x => x.LessonUid,
                        principalTable: "lesson",
                        principalColumn: "LessonUid");
                });

            // Answer attempts on a question. QuestionUid is nullable and cascades, so attempts are
            // deleted with their question. The later QuestionUid index serves both that cascade
            // and lookups per question.
            migrationBuilder.CreateTable(
                name: "quiz_attempt",
                columns: table => new
                {
                    AttemptUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    QuestionUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ElapsedMs = table.Column<int>(type: "INTEGER", nullable: false),
                    Grade = table.Column<int>(type: "INTEGER", nullable: false),
                    IsCorrect = table.Column<bool>(type: "INTEGER", nullable: false),
                    SelectedIndex = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_quiz_attempt", x => x.AttemptUid);
                    table.ForeignKey(
                        name: "FK_quiz_attempt_quiz_question_QuestionUid",
                        column: x => x.QuestionUid,
                        principalTable: "quiz_question",
                        principalColumn: "QuestionUid",
                        onDelete: ReferentialAction.Cascade);
                });

            // Options of a question. The unique index on QuestionUid with Index allows at most one
            // option per position, so a second option at Index 2 for the same question fails.
            // Options with a null QuestionUid are not bound by that limit.
            migrationBuilder.CreateTable(
                name: "quiz_option",
                columns: table => new
                {
                    OptionUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    QuestionUid = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true, collation: "NOCASE"),
                    AudioPath = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true, collation: "NOCASE"),
                    ContentHtml = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    ImagePath = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true, collation: "NOCASE"),
                    Index = table.Column<int>(type: "INTEGER", nullable: false),
                    IsCorrect = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_quiz_option", x => x.OptionUid);
                    table.ForeignKey(
                        name: "FK_quiz_option_quiz_question_QuestionUid",
                        column: x => x.QuestionUid,
                        principalTable: "quiz_question",
                        principalColumn: "QuestionUid",
                        onDelete: ReferentialAction.Cascade);
                });

            // Phrases attached to a word through a nullable WordId. Its foreign key has no delete
            // action, so a word that still has phrases cannot be deleted while enforcement is on.
            // Language is required and has no declared length.
            migrationBuilder.CreateTable(
                name: "word_phrase",
                columns: table => new
                {
                    PhraseId = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false, collation: "NOCASE"),
                    WordId = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true, collation: "NOCASE"),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    IsToDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsVerified = table.Column<bool>(type: "INTEGER", nullable: false),
                    Language = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    Level = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    Memo = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true, collation: "NOCASE"),
                    PhraseText = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false, collation: "NOCASE"),
                    PhraseType = table.Column<int>(type: "INTEGER", nullable: false),
                    SourceId = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true, collation: "NOCASE"),
                    SourceTable = table.Column<string>(type: "TEXT", maxLength: 30, nullable: true, collation: "NOCASE"),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedBy = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_word_phrase", x => x.PhraseId);
                    table.ForeignKey(
                        name: "FK_word_phrase_word_WordId",
                        column: x => x.WordId,
                        principalTable: "word",
                        principalColumn: "WordId");
                });

            // Indexes follow the tables so that each CreateIndex names a table that already
            // exists. SQLite does not index foreign key columns on its own. Single-column indexes
            // such as this one on PlaylistId let the cascade from playlist find child rows without
            // scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_audio_file_item_PlaylistId",
                table: "audio_file_item",
                column: "PlaylistId");

            // For rows with equal UserId and SourceId, this index returns one source's history in
            // CreatedAt order, or over a CreatedAt range, directly.
            migrationBuilder.CreateIndex(
                name: "IX_flashcard_history_UserId_SourceId_CreatedAt",
                table: "flashcard_history",
                columns: new[] { "UserId", "SourceId", "CreatedAt" });

            // Second history index, for queries by source table and root instead of a single
            // source id. It also ends in CreatedAt, for ordered or range reads.
            migrationBuilder.CreateIndex(
                name: "IX_flashcard_history_UserId_SourceTable_SourceRootId_CreatedAt",
                table: "flashcard_history",
                columns: new[] { "UserId", "SourceTable", "SourceRootId", "CreatedAt" });

            // Serves the addressee foreign key and lookups of the links one user has received.
            migrationBuilder.CreateIndex(
                name: "IX_friend_link_AddresseeUserId",
                table: "friend_link",
                column: "AddresseeUserId");

            // Unique and ordered: (A, B) and (B, A) are different keys. The database allows one
            // link in each direction between two users but rejects a second link from A to B.
            migrationBuilder.CreateIndex(
                name: "IX_friend_link_RequesterUserId_AddresseeUserId",
                table: "friend_link",
                columns: new[] { "RequesterUserId", "AddresseeUserId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_grammar_example_row_GrammarGroupId",
                table: "grammar_example_row",
                column: "GrammarGroupId");

            // Because GrammarSetId leads this unique index, it also serves the cascade from
            // grammar_set.
            migrationBuilder.CreateIndex(
                name: "IX_grammar_group_row_GrammarSetId_GroupKey",
                table: "grammar_group_row",
                columns: new[] { "GrammarSetId", "GroupKey" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_grammar_set_LessonUid_Version",
                table: "grammar_set",
                columns: new[] { "LessonUid", "Version" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_grammar_unit_TopicId",
                table: "grammar_unit",
                column: "TopicId");

            // Indexes the column that carries the learning_book foreign key. The LBUid column on
            // this table has no index.
            migrationBuilder.CreateIndex(
                name: "IX_learning_book_share_LearningBookLBUid",
                table: "learning_book_share",
                column: "LearningBookLBUid");

            // Serves the cascade from friend on TargetUserId.
            migrationBuilder.CreateIndex(
                name: "IX_learning_book_share_TargetUserId",
                table: "learning_book_share",
                column: "TargetUserId");

            // Serves the cascade from learning_book. The composite learning_item indexes lead with
            // UserId, so they cannot.
            migrationBuilder.CreateIndex(
                name: "IX_learning_item_LBUid",
                table: "learning_item",
                column: "LBUid");

            migrationBuilder.CreateIndex(
                name: "IX_learning_item_UserId_TargetLang_LBUid_SourceTable",
                table: "learning_item",
                columns: new[] { "UserId", "TargetLang", "LBUid", "SourceTable" });

            migrationBuilder.CreateIndex(
                name: "IX_learning_item_UserId_TargetLang_LBUid_SourceTable_SourceId",
                table: "learning_item",
                columns: new[] { "UserId", "TargetLang", "LBUid", "SourceTable", "SourceId" },
                unique: true);

            // This index leaves out LBUid. It serves lookups by user, language, source table and
            // source id without naming a book.
            migrationBuilder.CreateIndex(
                name: "IX_learning_item_UserId_TargetLang_SourceTable_SourceId",
                table: "learning_item",
                columns: new[] { "UserId", "TargetLang", "SourceTable", "SourceId" });

            // Serves the CourseUid self reference, so finding the lessons that name a course
            // lesson needs no scan.
            migrationBuilder.CreateIndex(
                name: "IX_lesson_CourseUid",
                table: "lesson",
                column: "CourseUid");

            // Leads with OwnerId, so it also serves lookups by owner alone. Visibility then
            // narrows the rows of one owner.
            migrationBuilder.CreateIndex(
                name: "IX_lesson_OwnerId_Visibility",
                table: "lesson",
                columns: new[] { "OwnerId", "Visibility" });

            migrationBuilder.CreateIndex(
                name: "IX_lesson_PublisherId",
                table: "lesson",
                column: "PublisherId");

            migrationBuilder.CreateIndex(
                name: "ux_lesson_access_lesson_user_type",
                table: "lesson_access",
                columns: new[] { "LessonUid", "GrantedToUserId", "AccessType" },
                unique: true);

            // Serves the cascade from lesson into lesson_item.
            migrationBuilder.CreateIndex(
                name: "IX_lesson_item_LessonUid",
                table: "lesson_item",
                column: "LessonUid");

            // Lets the SetNull rule on SentenceItemUid find the items that point at a sentence
            // item without a scan when that item is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_lesson_item_SentenceItemUid",
                table: "lesson_item",
                column: "SentenceItemUid");

            // LessonItemUid has no foreign key on this table, so this index only speeds lookups by
            // item.
            migrationBuilder.CreateIndex(
                name: "IX_lesson_item_lexeme_LessonItemUid",
                table: "lesson_item_lexeme",
                column: "LessonItemUid");

            migrationBuilder.CreateIndex(
                name: "IX_lesson_item_lexeme_LessonUid_LexemeKey",
                table: "lesson_item_lexeme",
                columns: new[] { "LessonUid", "LexemeKey" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_lesson_share_LessonUid_TargetUserId",
                table: "lesson_share",
                columns: new[] { "LessonUid", "TargetUserId" },
                unique: true);

            // TargetUserId is the second column of the share unique index, which cannot serve
            // lookups on it alone. The cascade from friend uses this index instead.
            migrationBuilder.CreateIndex(
                name: "IX_lesson_share_TargetUserId",
                table: "lesson_share",
                column: "TargetUserId");

            migrationBuilder.CreateIndex(
                name: "IX_lexeme_grade_UserId_LexemeKey",
                table: "lexeme_grade",
                columns: new[] { "UserId", "LexemeKey" },
                unique: true);

            // Serves lookups of a playlist's children, including the check that blocks deleting a
            // parent.
            migrationBuilder.CreateIndex(
                name: "IX_playlist_ParentId",
                table: "playlist",
                column: "ParentId");

            migrationBuilder.CreateIndex(
                name: "ux_publisher_member_publisher_user",
                table: "publisher_member",
                columns: new[] { "PublisherId", "UserId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_quiz_attempt_QuestionUid",
                table: "quiz_attempt",
                column: "QuestionUid");

            migrationBuilder.CreateIndex(
                name: "IX_quiz_option_QuestionUid_Index",
                table: "quiz_option",
                columns: new[] { "QuestionUid", "Index" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_quiz_question_Origin_OriginId",
                table: "quiz_question",
                columns: new[] { "Origin", "OriginId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_quiz_question_SessionUid",
                table: "quiz_question",
                column: "SessionUid");

            migrationBuilder.CreateIndex(
                name: "IX_saved_sense_local_DedupKey",
                table: "saved_sense_local",
                column: "DedupKey",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_saved_sense_local_SyncedAt",
                table: "saved_sense_local",
                column: "SyncedAt");

            migrationBuilder.CreateIndex(
                name: "IX_saved_sense_local_UpdatedAt",
                table: "saved_sense_local",
                column: "UpdatedAt");

            // Non-unique companion to the next index. For rows with equal UserId, SourceTable and
            // SourceRootId, it yields DueAt in order, so the earliest-due rows come first.
            migrationBuilder.CreateIndex(
                name: "IX_srs_state_UserId_SourceTable_SourceRootId_DueAt",
                table: "srs_state",
                columns: new[] { "UserId", "SourceTable", "SourceRootId", "DueAt" });

            // Unique over six columns. SourceRootId is nullable, so two rows with a null
            // SourceRootId and otherwise equal values do not collide.
            migrationBuilder.CreateIndex(
                name: "IX_srs_state_UserId_SourceTable_SourceRootId_SourceId_PromptMask_AnswerMask",
                table: "srs_state",
                columns: new[] { "UserId", "SourceTable", "SourceRootId", "SourceId", "PromptMask", "AnswerMask" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_translation_LessonUid",
                table: "translation",
                column: "LessonUid");

            migrationBuilder.CreateIndex(
                name: "IX_translation_SourceTable_SourceField_SourceUid_TransLang",
                table: "translation",
                columns: new[] { "SourceTable", "SourceField", "SourceUid", "TransLang" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_user_language_UserId_Language",
                table: "user_language",
                columns: new[] { "UserId", "Language" });

            migrationBuilder.CreateIndex(
                name: "IX_user_lesson_link_LessonUid",
                table: "user_lesson_link",
                column: "LessonUid");

            migrationBuilder.CreateIndex(
                name: "IX_user_lesson_link_UserId_LessonUid",
                table: "user_lesson_link",
                columns: new[] { "UserId", "LessonUid" },
                unique: true);

            // LessonUid on the override tables has no foreign key, so these per-lesson indexes
            // only speed reads.
            migrationBuilder.CreateIndex(
                name: "IX_user_native_chunks_override_LessonUid",
                table: "user_native_chunks_override",
                column: "LessonUid");

            // At most one override per user, item and language. All three columns are required, so
            // every row is bound by the limit.
            migrationBuilder.CreateIndex(
                name: "IX_user_native_chunks_override_UserId_LessonItemUid_TransLang",
                table: "user_native_chunks_override",
                columns: new[] { "UserId", "LessonItemUid", "TransLang" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_user_native_override_LessonUid",
                table: "user_native_override",
                column: "LessonUid");

            migrationBuilder.CreateIndex(
                name: "IX_user_native_override_UserId_LessonItemUid_TransLang",
                table: "user_native_override",
                columns: new[] { "UserId", "LessonItemUid", "TransLang" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_user_note_LessonUid",
                table: "user_note",
                column: "LessonUid");

            migrationBuilder.CreateIndex(
                name: "IX_user_note_SourceTable_SourceUid_CreatedBy",
                table: "user_note",
                columns: new[] { "SourceTable", "SourceUid", "CreatedBy" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_user_target_chunks_override_LessonUid",
                table: "user_target_chunks_override",
                column: "LessonUid");

            migrationBuilder.CreateIndex(
                name: "IX_user_target_chunks_override_UserId_LessonItemUid",
                table: "user_target_chunks_override",
                columns: new[] { "UserId", "LessonItemUid" },
                unique: true);

            // Also serves the Restrict check from word_lexeme, since LexemeId leads.
            migrationBuilder.CreateIndex(
                name: "IX_word_LexemeId_Source_SenseIndex_LangTarget",
                table: "word",
                columns: new[] { "LexemeId", "Source", "SenseIndex", "LangTarget" });

            migrationBuilder.CreateIndex(
                name: "IX_word_form_FormTextNorm_LangTarget",
                table: "word_form",
                columns: new[] { "FormTextNorm", "LangTarget" },
                unique: true);

            // word_form's unique index leads with FormTextNorm, so LexemeId needs this index for
            // the Restrict check from word_lexeme.
            migrationBuilder.CreateIndex(
                name: "IX_word_form_LexemeId",
                table: "word_form",
                column: "LexemeId");

            migrationBuilder.CreateIndex(
                name: "IX_word_lexeme_LangTarget_Lemma",
                table: "word_lexeme",
                columns: new[] { "LangTarget", "Lemma" },
                unique: true);

            // Serves the word foreign key on word_phrase, including the check that blocks deleting
            // a word that still has phrases.
            migrationBuilder.CreateIndex(
                name: "IX_word_phrase_WordId",
                table: "word_phrase",
                column: "WordId");

            // Sentence is the last key column. Two different sentences for the same word,
            // languages and sense coexist, while an exact repeat, ignoring ASCII case, fails.
            migrationBuilder.CreateIndex(
                name: "IX_word_sentence_WordId_LangTarget_LangNative_SenseIndex_Sentence",
                table: "word_sentence",
                columns: new[] { "WordId", "LangTarget", "LangNative", "SenseIndex", "Sentence" },
                unique: true);
        }

        /// <summary>
        /// Reverses Up by dropping every table it created. Dropping a table also drops its indexes,
        /// so no DropIndex calls are needed. The order runs from tables nothing points at up to the
        /// tables they reference. With SQLite foreign key enforcement on, dropping a table first
        /// deletes its rows, and that delete would fail on a parent still referenced by a child
        /// row.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The first group holds tables with no foreign keys and child tables. None of them is
            // a parent of another table in this group, so their order among themselves does not
            // matter.
            migrationBuilder.DropTable(
                name: "ai_direct_usage_log");

            migrationBuilder.DropTable(
                name: "audio_file_item");

            migrationBuilder.DropTable(
                name: "category");

            migrationBuilder.DropTable(
                name: "flashcard_history");

            migrationBuilder.DropTable(
                name: "friend_link");

            migrationBuilder.DropTable(
                name: "grammar_example_row");

            migrationBuilder.DropTable(
                name: "grammar_unit");

            migrationBuilder.DropTable(
                name: "learning_book_share");

            migrationBuilder.DropTable(
                name: "learning_item");

            migrationBuilder.DropTable(
                name: "lesson_access");

            migrationBuilder.DropTable(
                name: "lesson_artifact");

            migrationBuilder.DropTable(
                name: "lesson_item");

            migrationBuilder.DropTable(
                name: "lesson_item_lexeme");

            migrationBuilder.DropTable(
                name: "lesson_share");

            migrationBuilder.DropTable(
                name: "lexeme_grade");

            migrationBuilder.DropTable(
                name: "publisher_member");

            migrationBuilder.DropTable(
                name: "quiz_attempt");

            migrationBuilder.DropTable(
                name: "quiz_option");

            migrationBuilder.DropTable(
                name: "role");

            migrationBuilder.DropTable(
                name: "saved_sense_local");

            migrationBuilder.DropTable(
                name: "srs_setting");

            migrationBuilder.DropTable(
                name: "srs_state");

            migrationBuilder.DropTable(
                name: "sync_queue");

            migrationBuilder.DropTable(
                name: "sync_state");

            migrationBuilder.DropTable(
                name: "translated_text_cache");

            migrationBuilder.DropTable(
                name: "translation");

            migrationBuilder.DropTable(
                name: "user_language");

            migrationBuilder.DropTable(
                name: "user_lesson_folder");

            migrationBuilder.DropTable(
                name: "user_lesson_link");

            migrationBuilder.DropTable(
                name: "user_native_chunks_override");

            migrationBuilder.DropTable(
                name: "user_native_override");

            migrationBuilder.DropTable(
                name: "user_note");

            migrationBuilder.DropTable(
                name: "user_target_chunks_override");

            migrationBuilder.DropTable(
                name: "word_form");

            migrationBuilder.DropTable(
                name: "word_phrase");

            migrationBuilder.DropTable(
                name: "word_sentence");

            // From here on each dropped table is a parent, and each goes only after every table
            // that references it. playlist follows audio_file_item.
            migrationBuilder.DropTable(
                name: "playlist");

            // grammar_group_row comes after grammar_example_row, already dropped, and before
            // grammar_set, dropped below, matching its place in the cascade chain.
            migrationBuilder.DropTable(
                name: "grammar_group_row");

            migrationBuilder.DropTable(
                name: "grammar_topic");

            migrationBuilder.DropTable(
                name: "learning_book");

            // friend is dropped after friend_link, learning_book_share and lesson_share, the three
            // tables holding references to it.
            migrationBuilder.DropTable(
                name: "friend");

            migrationBuilder.DropTable(
                name: "quiz_question");

            // lesson follows every table that references it: lesson_access, lesson_item,
            // lesson_share, translation, user_lesson_link and user_note.
            migrationBuilder.DropTable(
                name: "lesson");

            // word goes after word_phrase. word_lexeme is dropped last, after both word and
            // word_form, because both reference it with Restrict.
            migrationBuilder.DropTable(
                name: "word");

            migrationBuilder.DropTable(
                name: "grammar_set");

            migrationBuilder.DropTable(
                name: "quiz_session");

            // publisher comes after lesson and publisher_member, the two tables holding
            // PublisherId references.
            migrationBuilder.DropTable(
                name: "publisher");

            migrationBuilder.DropTable(
                name: "word_lexeme");
        }
    }
}

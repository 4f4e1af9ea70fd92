/*
 * Builds the Entity Framework Core model for a PostgreSQL database that combines the ASP.NET Core
 * Identity tables with the application's lesson, dictionary, quiz, spaced-repetition, credit and
 * publisher data. The host passes options through the constructor. OnConfiguring adds a built-in
 * Npgsql connection with snake_case naming only when those options are empty, and
 * ConfigureConventions fixes decimal precision across the whole model. OnModelCreating first lets
 * the Identity base create its entity types, then renames those tables and adds keys, unique and
 * composite indexes, relationships with delete behaviors, and soft-delete query filters. Several
 * filters are raw SQL strings that name snake_case columns, so they depend on that naming.
 */
using Zalrator.Domain.Entities;
using Zalrator.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using EFCore.NamingConventions;


namespace Zalrator.Data;

/// <summary>
/// Identity context keyed by string IDs; every DbSet below maps an entity type into the same
/// PostgreSQL schema.
/// </summary>
public class RemoteDbContext : IdentityDbContext<AppUser, AppRole, string>
{
    /// <summary>
    /// Options built by the host are handed to the Identity base; when they already carry a
    /// provider, OnConfiguring adds nothing.
    /// </summary>
    public RemoteDbContext(DbContextOptions<RemoteDbContext> options) : base(options) { }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // The early return means host-supplied options always take precedence over the built-in
        // connection below.
        if (optionsBuilder.IsConfigured) return; // API 에서 이미 구성한 경우 우회
        // Used only when no provider was configured before this call.
        var connectionString = "Host=localhost;Port=5432;Database=eckodb;Username=zalrator;Password=CHANGE_ME";
        // Migrations are looked up in the named assembly rather than this one, and snake_case
        // naming turns a property such as InviteeEmail into the column invitee_email.
        optionsBuilder.UseNpgsql(connectionString, x => x.MigrationsAssembly("Zalrator.Migrations.Pg")).UseSnakeCaseNamingConvention();
    }

    protected override void ConfigureConventions(ModelConfigurationBuilder builder)
    {
        // Every decimal property becomes numeric(18,6): at most 12 digits before the point, and a
        // value such as 1.23456789 is stored rounded to 1.234568.
        builder.Properties<decimal>().HavePrecision(18, 6);
    }

    // Canonical DbSets
    public DbSet<OauthFlowSession> OauthFlowSessions { get; set; }
    public DbSet<ExternalAccessToken> ExternalAccessTokens { get; set; }
    public DbSet<Language> Languages { get; set; }
    public DbSet<AppUser> AppUsers { get; set; }
    public DbSet<AppRole> AppRoles { get; set; }
    public DbSet<UserSessionEntity> UserSessions { get; set; }
    public DbSet<SsoTicket> SsoTickets { get; set; }
    public DbSet<Invitation> Invitations { get; set; }
    public DbSet<MembershipPlan> MembershipPlans { get; set; }
    public DbSet<UserSubscription> UserSubscriptions { get; set; }
    public DbSet<UserSubscriptionHistory> UserSubscriptionHistories { get; set; }
    public DbSet<UserCredit> UserCredits { get; set; }
    public DbSet<CreditTransaction> CreditTransactions { get; set; }
    public DbSet<CreditsLot> CreditsLots { get; set; }
    public DbSet<CouponCode> CouponCodes { get; set; }

    public DbSet<Friend> Friends { get; set; }
    public DbSet<AiUsageLog> AiUsageLogs { get; set; }
    public DbSet<AiDirectUsageLog> AiDirectUsageLogs { get; set; }
    public DbSet<FriendLink> FriendLinks { get; set; }
    public DbSet<UserLanguage> UserLanguages { get; set; }
    public DbSet<UserNote> UserNotes { get; set; }
    public DbSet<Lesson> Lessons { get; set; }
    public DbSet<LessonItem> LessonItems { get; set; }
    // ── Dictionary (JDict) ─────────────────────────────────────────────────────
    public DbSet<WordMeaningCache> WordMeaningCaches { get; set; }
    public DbSet<WordLexeme>       WordLexemes       { get; set; }
    public DbSet<Word>             Words             { get; set; }
    public DbSet<WordForm>         WordForms         { get; set; }
    public DbSet<WordPhrase>       Phrases           { get; set; }
    public DbSet<WordSentence>     WordSentences     { get; set; }
    public DbSet<Translation> Translations { get; set; }
    public DbSet<TranslatedTextCache> TranslatedTextCaches { get; set; }
    public DbSet<FlashcardHistory> FlashcardHistories { get; set; }
    public DbSet<AudioFileItem> AudioFiles { get; set; }
    public DbSet<Playlist> Playlists { get; set; }
    public DbSet<Category>  Categories { get; set; }
    public DbSet<Role>      Roles      { get; set; }
    public DbSet<GrammarTopic> GrammarTopics { get; set; }
    public DbSet<GrammarUnit> GrammarUnits { get; set; }
    public DbSet<GrammarSet> GrammarSets { get; set; }
    public DbSet<GrammarGroupRow> GrammarGroups { get; set; }
    public DbSet<GrammarExampleRow> GrammarExamples { get; set; }
    public DbSet<LessonArtifact> LessonArtifacts { get; set; }
    public DbSet<LearningBook>     LearningBooks  { get; set; }
    public DbSet<LearningItem>     LearningItems  { get; set; }
    public DbSet<QuizSession> QuizSessions { get; set; }
    public DbSet<QuizQuestion> QuizQuestions  { get; set; }
    public DbSet<QuizOption>   QuizOptions    { get; set; }
    public DbSet<QuizAttempt>  QuizAttempts   { get; set; }
    public DbSet<SrsSetting> SrsSettings { get; set; }
    public DbSet<SrsState>   SrsStates   { get; set; }
    public DbSet<LexemeGrade> LexemeGrades { get; set; }
    public DbSet<LessonItemLexeme> LessonItemLexemes { get; set; }
    public DbSet<SavedSense> SavedSenses { get; set; }
    public DbSet<UserLessonLink> UserLessonLinks { get; set; }
    public DbSet<UserLessonFolder> UserLessonFolders { get; set; }
    public DbSet<UserTargetChunksOverride> UserTargetChunksOverrides { get; set; }
    public DbSet<UserNativeChunksOverride> UserNativeChunksOverrides { get; set; }
    public DbSet<UserNativeOverride> UserNativeOverrides { get; set; }
    public DbSet<LessonShare> LessonShares { get; set; }
    public DbSet<LessonLike> LessonLikes { get; set; }
    public DbSet<Hashtag> Hashtags { get; set; }

    public DbSet<PaymentOrder> PaymentOrders { get; set; }

    public DbSet<Publisher> Publishers { get; set; }
    public DbSet<LessonAccess> LessonAccesses { get; set; }

    public DbSet<PublisherMember> PublisherMembers { get; set; }

    protected override void OnModelCreating(ModelBuilder b)
    {
        // Must run first so the Identity entity types exist before the ToTable calls below rename
        // them. Without it the Identity tables would not be mapped.
        base.OnModelCreating(b);

        // Analytics events
        b.Entity<AnalyticsEvent>(e =>
        {
            // Calling Entity here adds AnalyticsEvent to the model even though no DbSet exposes
            // it.
            e.HasIndex(x => x.CreatedAt);
            e.HasIndex(x => x.EventName);
            e.HasIndex(x => x.UserId);
        });

        // Identity tables naming
        b.Entity<AppUser>(e => {
            e.Property(x => x.Email).HasColumnType("citext");
            e.HasIndex(x => x.Email).IsUnique();
        });
        // Entity<T> calls on the same type add to one builder, so this rename combines with the
        // email settings above.
        b.Entity<AppUser>().ToTable("asp_user");
        b.Entity<AppRole>().ToTable("asp_role");
        b.Entity<IdentityUserClaim<string>>().ToTable("asp_user_claim");
        b.Entity<IdentityUserLogin<string>>().ToTable("asp_user_login");
        b.Entity<IdentityUserToken<string>>().ToTable("asp_user_token");
        b.Entity<IdentityRoleClaim<string>>().ToTable("asp_role_claim");
        b.Entity<IdentityUserRole<string>>().ToTable("asp_user_role");

        // Invitations
        b.Entity<Invitation>(e =>
        {
            // One invitation per inviter and invitee email. The raw SQL filter exempts rows whose
            // invitee_email is null, so any number of those may exist.
            e.HasIndex(x => new { x.InviterUserId, x.InviteeEmail })
             .IsUnique()
             .HasFilter("invitee_email IS NOT NULL");
        });

        // AppUser
        b.Entity<AppUser>(e =>
        {
            // Indexes GoogleId for lookups but explicitly allows several users to share a value.
            e.HasIndex(x => x.GoogleId).IsUnique(false);
        });

        // SsoTicket
        b.Entity<SsoTicket>(e =>
        {
            e.HasIndex(x => x.UserId);
            // Lets a lookup by ticket ID also range-check ExpiresAt from the same index.
            e.HasIndex(x => new { x.TicketId, x.ExpiresAt });
        });

        // AI usage logs
        b.Entity<AiUsageLog>(e =>
        {
            // AiUsageLog and AiDirectUsageLog are both keyed by their own Uid column.
            e.HasKey(x => x.Uid);
        });
        b.Entity<AiDirectUsageLog>(e =>
        {
            e.HasKey(x => x.Uid);
        });

        // UserNote
        b.Entity<UserNote>(_ => { });


        // FriendLink
        b.Entity<FriendLink>(entity =>
        {
            // The unique pair allows only one link from a given requester to a given addressee.
            // The reversed pair is a separate row.
            entity.HasKey(e => e.LinkUid);
            entity.HasIndex(e => new { e.RequesterUserId, e.AddresseeUserId }).IsUnique();

            // NoAction leaves a link row in place when the referenced user row is deleted; the
            // database then rejects the delete while links exist.
            entity.HasOne(e => e.Requester)
                .WithMany()
                .HasForeignKey(e => e.RequesterUserId)
                .OnDelete(DeleteBehavior.NoAction);

            entity.HasOne(e => e.Addressee)
                .WithMany()
                .HasForeignKey(e => e.AddresseeUserId)
                .OnDelete(DeleteBehavior.NoAction);
        });

        // Subscriptions (PK: user_id)
        b.Entity<UserSubscription>(e =>
        {
            // With UserId as the primary key, each user has at most one subscription row, and
            // deleting the user deletes it.
            e.HasKey(x => x.UserId);
            e.HasOne<AppUser>()
                .WithMany()
                .HasForeignKey(x => x.UserId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        // Credits balance (PK: user_id)
        b.Entity<UserCredit>(e =>
        {
            // Same single-row-per-user rule as subscriptions: the credit balance is keyed and
            // cascaded on UserId.
            e.HasKey(x => x.UserId);
            e.HasOne<AppUser>()
                .WithMany()
                .HasForeignKey(x => x.UserId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        // Credit transactions
        b.Entity<CreditTransaction>(e =>
        {
            // Transactions get their own key and a non-unique UserId index, so a user can have any
            // number of them.
            e.HasKey(x => x.TxnUid);
            e.HasIndex(x => x.UserId);
            e.Property(x => x.Reason).HasMaxLength(64);
            e.Property(x => x.Note).HasMaxLength(512);
            // Each non-null reference can be recorded once. For example, inserting a second
            // transaction with the same reference_uid fails, while rows with a null reference are
            // never constrained.
            e.HasIndex(x => x.ReferenceUid).IsUnique().HasFilter("\"reference_uid\" IS NOT NULL");
        });

        // Friend 관계 키/인덱스
        b.Entity<FriendLink>(entity =>
        {
            // Unique(중복 방지)와 FK 인덱스는 RequesterUid/AddresseeUid 쌍에만 둠
            entity.HasIndex(e => new { e.RequesterUserId, e.AddresseeUserId })
                  .IsUnique();

            // This second FriendLink block configures the same two relationships again, and its
            // Restrict is what the final model keeps. Deleting a user who still appears in a link
            // is refused.
            entity.HasOne(fl => fl.Requester)
                  .WithMany()                                  // 프로퍼티 없으니 Navigation 생략
                  .HasForeignKey(fl => fl.RequesterUserId)
                  .OnDelete(DeleteBehavior.Restrict);

            entity.HasOne(fl => fl.Addressee)
                  .WithMany()
                  .HasForeignKey(fl => fl.AddresseeUserId)
                  .OnDelete(DeleteBehavior.Restrict);
        });


        // UserLanguage
        b.Entity<UserLanguage>(e =>
        {
            // Not unique, so the same user and language pair may appear in more than one row.
            e.HasIndex(x => new { x.UserId, x.Language });
        });

                // NoteUid is the key. The unique index allows only one note for a given source
                // table, source row and CreatedBy value.
                b.Entity<UserNote>(e =>
        {
            // PK : NoteUid 한 컬럼
            e.HasKey(x => x.NoteUid);

            // (SourceTable, SourceUid, CreatedBy) 순으로 조회 최적화 인덱스
            e.HasIndex(x => new { x.SourceTable, x.SourceUid, x.CreatedBy })
            .IsUnique();
        });

                b.Entity<Lesson>(e =>
        {
            // The Visibility value is stored as an integer column. The index below serves queries
            // that filter by owner and then by visibility.
            e.Property(x => x.Visibility).HasConversion<int>();
            e.HasIndex(x => new { x.OwnerId, x.Visibility });
        });

        // ===== LessonItem uniq & indexes =================================
        b.Entity<LessonItem>(e =>
        {
            // ③-⑨  SentenceItem(SentenceItemUid) 을 가리키는 FK
            e.HasIndex(x => x.SentenceItemUid);

            // 자가-FK 관계 정의
            e.HasOne(x => x.Sentence)
             .WithMany()                              // 반대편 collection 없으면 생략
             .HasForeignKey(x => x.SentenceItemUid)
             .OnDelete(DeleteBehavior.Restrict);      // 필요에 따라 Cascade
        });


        // Composite unique index on UserId and LessonUid; inserting a duplicate link raises a
        // unique violation.
        b.Entity<UserLessonLink>(e =>
        {
            e.HasIndex(x => new { x.UserId, x.LessonUid })
                .IsUnique();          // 한 사용자가 같은 레슨을 두 번 링크하지 못하도록
            
        });


        // === Dictionary entities ==========================================
        
        // 새로운 WordLexemes에 대한 인덱스 설정
        b.Entity<WordLexeme>(e =>
        {
            // A lemma is unique within its target language, so the same spelling may exist once
            // per language code of up to 16 characters.
            e.HasIndex(x => new { x.LangTarget, x.Lemma }).IsUnique();
            e.Property(x => x.LangTarget).HasMaxLength(16);
            e.Property(x => x.Lemma)     .HasMaxLength(200);

        });
        
        // Word 관계 설정을 글로벌 쿼리 필터보다 먼저 설정
        b.Entity<Word>(e =>
        {
            // Column order lets queries narrow by lexeme first, then source, sense index and
            // language.
            e.HasIndex(x => new { x.LexemeId, x.Source, x.SenseIndex, x.LangTarget });
            
            // Restrict blocks deleting a WordLexeme while any Word sense still references it.
            e.HasOne(x => x.Lexeme)
             .WithMany(x => x.Senses)
             .HasForeignKey(x => x.LexemeId)
             .OnDelete(DeleteBehavior.Restrict);
             
        });

        // WordForm 관계 설정을 글로벌 쿼리 필터보다 먼저 설정
        b.Entity<WordForm>(e =>
        {
            // A normalized form text maps to a single row per language, so one form cannot belong
            // to two lexemes in the same language.
            e.HasIndex(x => new { x.FormTextNorm, x.LangTarget })
             .IsUnique();
            
            // As with senses, a lexeme that still has forms cannot be deleted.
            e.HasOne(x => x.Lexeme)
             .WithMany(x => x.Forms)
             .HasForeignKey(x => x.LexemeId)
             .OnDelete(DeleteBehavior.Restrict);
             
        });

        // WordSentence 저장용 정책(v3): 문장 PK
        b.Entity<WordSentence>(e =>
        {
            // The unique key spans the sentence text itself, so the same sentence for the same
            // word, language pair and sense is stored once.
            e.HasIndex(x => new { x.WordId, x.LangTarget, x.LangNative, x.SenseIndex, x.Sentence })
             .IsUnique(); // INSERT … ON CONFLICT DO NOTHING

        });

        // User-specific global chunks override (Translate/Cap)
        b.Entity<UserTargetChunksOverride>(e =>
        {
            // One target-chunks override per user and lesson item; the LessonUid index supports
            // lookups by lesson.
            e.HasIndex(x => new { x.UserId, x.LessonItemUid }).IsUnique();
            e.HasIndex(x => new { x.LessonUid });
            // Rows whose DeletedAt holds anything other than its type's default are hidden from
            // every query on this set unless query filters are ignored.
            e.HasQueryFilter(x => x.DeletedAt == default);
        });

        // User-specific native chunks override (per TransLang)
        b.Entity<UserNativeChunksOverride>(e =>
        {
            // Native-chunk overrides add TransLang to the key, so a user may hold one override per
            // lesson item for each translation language.
            e.HasIndex(x => new { x.UserId, x.LessonItemUid, x.TransLang }).IsUnique();
            e.HasIndex(x => new { x.LessonUid });
            // Same soft-delete filter as the target-chunks overrides.
            e.HasQueryFilter(x => x.DeletedAt == default);
        });

        b.Entity<UserNativeOverride>(e =>
        {
            // Same uniqueness and soft-delete rules as the native-chunk overrides, applied to
            // UserNativeOverride.
            e.HasIndex(x => new { x.UserId, x.LessonItemUid, x.TransLang }).IsUnique();
            e.HasIndex(x => new { x.LessonUid });
            e.HasQueryFilter(x => x.DeletedAt == default);
        });

        // LessonShare
        b.Entity<LessonShare>(e =>
        {
            // A lesson can be shared with a given target user only once.
            e.HasIndex(x => new { x.LessonUid, x.TargetUserId }).IsUnique();
        });

        // Hashtag
        b.Entity<Hashtag>(e =>
        {
            // Table and column names are set explicitly, so this mapping stays fixed regardless of
            // the naming convention in use.
            e.ToTable("hashtag");
            e.HasKey(x => x.TagUid);
            e.Property(x => x.TagUid).HasColumnName("tag_uid");
            e.Property(x => x.TagKey).HasColumnName("tag_key");
            e.Property(x => x.TagText).HasColumnName("tag_text");
            e.Property(x => x.Lang).HasColumnName("lang");
            e.Property(x => x.GroupKey).HasColumnName("group_key");
            e.Property(x => x.UsageCount).HasColumnName("usage_count");
            // TagKey is unique; GroupKey is only indexed, so many tags can share a group.
            e.HasIndex(x => x.TagKey).IsUnique();
            e.HasIndex(x => x.GroupKey);
        });

        // LessonLike (좋아요)
        b.Entity<LessonLike>(e =>
        {
            // Likes are deleted with their lesson. The unique pair limits each user to one like
            // per lesson.
            e.HasKey(x => x.LikeUid);
            e.HasOne<Lesson>()
             .WithMany()
             .HasForeignKey(x => x.LessonUid)
             .OnDelete(DeleteBehavior.Cascade);
            e.HasIndex(x => new { x.LessonUid, x.UserId }).IsUnique();
        });

        // Word evidence chunks uniqueness (natural composite)
        b.Entity<Translation>(e =>
        {
            // One translation per source table, field, row and translation language.
            e.HasIndex(x => new { x.SourceTable, x.SourceField, x.SourceUid, x.TransLang })
             .IsUnique();
        });

        // Grammar sets/groups uniqueness and indexes
        b.Entity<GrammarSet>(e =>
        {
            // Each lesson can have only one grammar set per version number.
            e.HasIndex(x => new { x.LessonUid, x.Version }).IsUnique();
        });
        b.Entity<GrammarGroupRow>(e =>
        {
            // Group keys are unique within a grammar set but may repeat across sets.
            e.HasIndex(x => new { x.GrammarSetId, x.GroupKey }).IsUnique();
        });

        // LearningItem
        b.Entity<LearningItem>(e =>
        {
            // A source item can appear once per user, target language and learning book, but it
            // may appear in several books.
            e.HasIndex(x => new { x.UserId, x.TargetLang, x.LBUid, x.SourceTable, x.SourceId }).IsUnique();
            // Serves lookups of a source item across all of a user's books. The next index serves
            // listing a book's items by source table.
            e.HasIndex(x => new { x.UserId, x.TargetLang, x.SourceTable, x.SourceId });
            e.HasIndex(x => new { x.UserId, x.TargetLang, x.LBUid, x.SourceTable });
        });

        // SRS
        b.Entity<SrsState>(e =>
        {
            // Prompt and answer masks are part of the key, so one source item can hold a separate
            // SRS state for each prompt/answer combination.
            e.HasIndex(x => new { x.UserId, x.SourceTable, x.SourceRootId, x.SourceId, x.PromptMask, x.AnswerMask })
             .IsUnique();
            // Ends with DueAt so that, after fixing user, table and root, due states can be read
            // as a range.
            e.HasIndex(x => new { x.UserId, x.SourceTable, x.SourceRootId, x.DueAt });
        });
        
        // Lexeme grades
        b.Entity<LexemeGrade>(e =>
        {
            // One grade per user and lexeme key.
            e.HasIndex(x => new { x.UserId, x.LexemeKey }).IsUnique();
        });

        b.Entity<LessonItemLexeme>(e =>
        {
            // Each lexeme key is listed once per lesson, even if several items contain it. The
            // LessonItemUid index finds entries by item.
            e.HasIndex(x => new { x.LessonUid, x.LexemeKey }).IsUnique();
            e.HasIndex(x => new { x.LessonItemUid });
        });
        
b.Entity<SavedSense>(e =>
{
    // A user can save a given sense of a lexeme once per sentence lesson item.
    e.HasIndex(x => new { x.UserId, x.SentenceLessonItemUid, x.LexemeKey, x.SenseKey }).IsUnique();
});



        b.Entity<FlashcardHistory>(e =>
        {
            // These three values must be non-null in the database.
            e.Property(x => x.HistoryUid).IsRequired();
            e.Property(x => x.UserId).IsRequired();
            e.Property(x => x.SourceId).IsRequired();
            // Prompt and answer masks are stored as integer columns.
            e.Property(x => x.PromptMask)
                .HasConversion<int>();          // 컬럼 이름 mask 그대로 사용 가정

            e.Property(x => x.AnswerMask)
                .HasConversion<int>();

// Serves per-user history within a source table and root, read in CreatedAt order.
e.HasIndex(x => new
{
    x.UserId,
    x.SourceTable,
    x.SourceRootId,
    x.CreatedAt          // utc-ms  (집계·정렬용)
});

            // (SourceId) 기준 조회 최적화
            e.HasIndex(x => new
            {
                x.UserId,
                x.SourceId,
                x.CreatedAt
            });
        });


    // === Quiz entities ===
    b.Entity<QuizQuestion>(e =>
    {
        // One quiz question per Origin and OriginId pair.
        e.HasIndex(q => new { q.Origin, q.OriginId }).IsUnique();           // ❶
    });

    b.Entity<QuizOption>(e =>
    {
        // Option positions are unique within a question.
        e.HasIndex(o => new { o.QuestionUid, o.Index }).IsUnique();         // ❷
    });

    // Deleting a question deletes its options.
    b.Entity<QuizQuestion>()
        .HasMany(q => q.Options)
        .WithOne(o => o.Question)
        .HasForeignKey(o => o.QuestionUid)
        .OnDelete(DeleteBehavior.Cascade);                                  // ❸

    // Attempts are likewise removed with their question.
    b.Entity<QuizQuestion>()
        .HasMany(q => q.Attempts)
        .WithOne(a => a.Question)
        .HasForeignKey(a => a.QuestionUid)
        .OnDelete(DeleteBehavior.Cascade);


        // PublisherMember
        b.Entity<PublisherMember>(entity =>
        {
            // A user joins a given publisher once; the index name is fixed instead of generated.
            entity.HasIndex(e => new { e.PublisherId, e.UserId })
                  .IsUnique()
                  .HasDatabaseName("ux_publisher_member_publisher_user");

            // Both IDs are required and limited to 10 characters.
            entity.Property(e => e.PublisherId).HasMaxLength(10).IsRequired();
            entity.Property(e => e.UserId).HasMaxLength(10).IsRequired();

            // Removing a publisher removes its member rows.
            entity.HasOne(e => e.Publisher)
                  .WithMany(p => p.Members)
                  .HasForeignKey(e => e.PublisherId)
                  .OnDelete(DeleteBehavior.Cascade);
        });

        // LessonAccess
        b.Entity<LessonAccess>(entity =>
        {
            // AccessUid is the key. The unique index allows each access type to be granted once
            // per lesson and user.
            entity.HasKey(e => e.AccessUid);

            entity.HasIndex(e => new { e.LessonUid, e.GrantedToUserId, e.AccessType })
                  .IsUnique()
                  .HasDatabaseName("ux_lesson_access_lesson_user_type");

            // LessonUid allows up to 36 characters, while both user IDs are limited to 10, and all
            // three are required.
            entity.Property(e => e.LessonUid).HasMaxLength(36).IsRequired();
            entity.Property(e => e.GrantedToUserId).HasMaxLength(10).IsRequired();
            entity.Property(e => e.GrantedByUserId).HasMaxLength(10).IsRequired();
        });
    }
}

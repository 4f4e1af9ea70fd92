/*
 * Extension methods that register the app's data-access interfaces with
 * Microsoft.Extensions.DependencyInjection, so consumers ask for an interface and receive a local
 * repository implementation. AddDataEf maps each repository interface to its implementation,
 * nearly all with scoped lifetime, and hands back the same collection so startup code can chain
 * further registrations. The language repository differs: it is a singleton backed by a remote
 * implementation.
 */
using System.Net.Http;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Services;
using RenraVel.Services.LocalRepositories;
using RenraVel.Services.Sync;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace RenraVel.Domain
{

    /// <summary>
    /// Registers deps
    /// </summary>
    public static class DataRegistration
    {
        /// <summary>
        /// Use Entity Framework Local Data base
        /// </summary>
        public static IServiceCollection AddDataEf(this IServiceCollection services)
        {
            // Scoped lifetime gives one instance per service scope, so services resolved in the
            // same scope share these repositories. A singleton that depended on one would keep a
            // single scope's instance for good.
            services.AddScoped<IFriendLinkRepository, FriendLinkLocalRepository>();
            services.AddScoped<IUserNoteRepository, UserNoteLocalRepository>();

            // UserItemViewResolver takes ILessonItemRepository, so removing this mapping breaks
            // its construction.
            services.AddScoped<ILessonRepository, LessonLocalRepository>();
            services.AddScoped<ILessonItemRepository, LessonItemLocalRepository>();

            services.AddScoped<ITranslationRepository, TranslationLocalRepository>();

            // Words
            services.AddScoped<IWordLexemeRepository, WordLexemeLocalRepository>();
            // When an interface is registered more than once, the container returns the last
            // mapping for single resolution. Any change of implementation should therefore replace
            // the existing line rather than add another.
            services.AddScoped<IWordRepository, WordLocalRepository>();
            services.AddScoped<IWordFormRepository, WordFormLocalRepository>();
            services.AddScoped<IWordPhraseRepository, WordPhraseLocalRepository>();
            services.AddScoped<IWordSentenceRepository, WordSentenceLocalRepository>();

            // Learning Books
            services.AddScoped<ILearningBookRepository, LearningBookLocalRepository>();
            services.AddScoped<ILearningItemRepository, LearningItemLocalRepository>();


            // Grammar
            services.AddScoped<IGrammarRepository, GrammarRepositoryLocal>();
            // The grammar, topic and unit interfaces each get their own local implementation, with
            // no sharing between them.
            services.AddScoped<IGrammarTopicRepository, GrammarTopicRepositoryLocal>();
            services.AddScoped<IGrammarUnitRepository, GrammarUnitRepositoryLocal>();

            // Study
            services.AddScoped<IFlashcardHistoryRepository, FlashcardHistoryLocalRepository>();
            // The quiz and SRS setting/state repositories are scoped like the rest, so a study
            // session resolved in one scope sees one instance of each.
            services.AddScoped<IQuizRepository, QuizRepositoryLocal>();
            services.AddScoped<ISrsSettingRepository, SrsSettingLocalRepository>();
            services.AddScoped<ISrsStateRepository, SrsStateLocalRepository>();

            // SRSState
            services.AddScoped<ISrsStateRepository, SrsStateLocalRepository>();

            // Audio
            services.AddScoped<IAudioRepository, AudioRepositoryLocal>();


            // Master table
            services.AddScoped<IMasterDataRepository, MasterDataLocalRepository>();

            // This is the only singleton here: one RemoteLanguageRepository lives as long as the
            // container. It must not take scoped dependencies, or it would hold them past their
            // scope.
            services.AddSingleton<ILanguageRepository, RemoteLanguageRepository>();

            // AI Usage
            services.AddScoped<IAiUsageLogRepository, AiUsageLogLocalRepository>();

            // User Lesson Link
            services.AddScoped<IUserLessonLinkRepository, UserLessonLinkLocalRepository>();
            // The user chunk, user native and official translation repositories registered here
            // are the ones UserItemViewResolver combines for its user-first lookups.
            services.AddScoped<IUserTargetChunksRepository, UserTargetChunksLocalRepository>();
            services.AddScoped<IUserNativeChunksRepository, UserNativeChunksLocalRepository>();
            services.AddScoped<IUserNativeRepository, UserNativeLocalRepository>();
            services.AddScoped<IOfficialTranslationRepository, OfficialTranslationLocalRepository>();
            services.AddScoped<ILessonShareRepository, LessonShareLocalRepository>();
            
            // Returning the same collection lets callers chain further Add calls.
            return services;
        }

        public static IServiceCollection AddDataApi(this IServiceCollection services, HttpClient httpClient)
        {  return services;
        }
    }
}

using Zalrator.Application.Diagnostics;
using Zalrator.Application.Reading;
using Zalrator.Application.Services;
using Zalrator.Data;
using Zalrator.Data.Interfaces;
using Zalrator.Data.Local;
using Zalrator.Domain;
using Zalrator.Domain.Interfaces;
using Zalrator.Domain.Services;
using Zalrator.Domain.ValueObjects;
using RenraVel.Domain;
using RenraVel.Handler;
using RenraVel.Helpers;
using RenraVel.Infrastructure;
using RenraVel.Services;
using RenraVel.Services.Admin;
using RenraVel.Services.Api;
using RenraVel.Services.LocalRepositories;
using RenraVel.Services.LocalServices;
using RenraVel.Services.Remote;
using RenraVel.Services.Study;
using RenraVel.Services.Sync;
using RenraVel.Services.Translations;
using RenraVel.Services.Translators;
using RenraVel.ViewModels;
using RenraVel.Views;
using Microsoft.CognitiveServices.Speech;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Devices;
using Plugin.Maui.Audio;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Markup;
using APES.MAUI;
using Polly;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using static RenraVel.ViewModels.LessonViewModel;
using static RenraVel.ViewModels.MyProfileViewModel;
using static RenraVel.ViewModels.RegisterViewModel;
using Pron = Zalrator.Application.Models;

namespace RenraVel
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>()
            .UseMauiCommunityToolkitMarkup()
            .UseMauiCommunityToolkit()
             .ConfigureContextMenuContainer()
            .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                });
            // optional: false makes startup throw when appsettings.json is absent.
            builder.Configuration.AddJsonFile("appsettings.json", optional: false, reloadOnChange: true);

#if WINDOWS
            builder.ConfigureMauiHandlers(handlers =>
            {
                // Replaces the WebView2 creation properties by reflection, so only the members
                // found at runtime are touched. WebView2 reads these properties when its core
                // initializes, so they only take effect if set before that happens.
                WebViewHandler.Mapper.AppendToMapping(
                    "WebView2FixReflection",
                    (handler, _) =>
                    {
                        var webView = handler.PlatformView
                            as Microsoft.UI.Xaml.Controls.WebView2;

                        if (webView == null)
                            return;

                        // Gives the embedded browser a per-user data folder under
                        // LocalApplicationData instead of its default location.
                        var folder = Path.Combine(
                            Environment.GetFolderPath(
                                Environment.SpecialFolder.LocalApplicationData),
                            "RenraVel",
                            "WebView2");

                        Directory.CreateDirectory(folder);

                        // ✅ Lấy CreationProperties động
                        var propInfo = webView.GetType()
                            .GetProperty("CreationProperties");

                        // If the property or type is not found, the view keeps its default
                        // settings and no error is raised.
                        if (propInfo == null)
                            return;

                        var propType = propInfo.PropertyType;

                        var creation = Activator.CreateInstance(propType);

                        if (creation == null)
                            return;

                        // ✅ Set UserDataFolder
                        propType.GetProperty("UserDataFolder")
                            ?.SetValue(creation, folder);

                        // Starts the embedded browser with GPU acceleration turned off.
                        propType.GetProperty("AdditionalBrowserArguments")
                            ?.SetValue(creation, "--disable-gpu");

                        // ✅ Gán lại vào WebView2
                        propInfo.SetValue(webView, creation);
                    });
            });
#endif

            // Api:BaseUrl must be present. It is passed to new Uri for several clients and
            // dereferenced when the database folder is chosen, so a missing value fails there.
            var apiBaseUrl = builder.Configuration.GetSection("Api:BaseUrl").Value;
            var webBaseUrl = builder.Configuration.GetSection("Web:BaseUrl").Value;
            AppSettings.ApiBaseUrl = apiBaseUrl;
            AppSettings.WebBaseUrl = webBaseUrl;

            // The WASAPI recorder is a singleton, so one capture instance is shared across the
            // whole app.
#if WINDOWS
            builder.Services.AddSingleton<ISystemAudioRecorder, SystemAudioRecorder_Wasapi>();
#else
            // WASAPI loopback capture exists only on Windows.
            builder.Services.AddSingleton<ISystemAudioRecorder, DummyNoSupportSystemAudioRecorder>();
#endif

            builder.Services.AddSingleton<IAnalyticsService, ApiAnalyticsService>();
            builder.Services.AddSingleton<IAnalyticsApiClient, AnalyticsApiClient>();
            #region [ Sercurity,  Http client registration and AI client setup ]

            // ===============================
            // Logging setup
            // ===============================
            var logDir = Path.Combine(FileSystem.AppDataDirectory, "logs");
            var logFile = Path.Combine(logDir, "log.txt");

            Directory.CreateDirectory(logDir);

            LogHelper.Init(logDir);
            builder.Logging.ClearProviders();
            builder.Logging
                .AddDebug()
                .AddFile(logFile, LogLevel.Warning);

            // ===============================
            // Dependency Injection registration
            // ===============================

            var services = builder.Services;

            builder.Services.AddSingleton<AuthApiClient>();
            builder.Services.AddTransient<AuthDelegatingHandler>();

            // Every request on "Cloud" passes through AuthDelegatingHandler. The infinite timeout
            // means a call ends only through its cancellation token or a handler.
            builder.Services.AddHttpClient("Cloud", client =>
            {
                client.BaseAddress = new Uri(apiBaseUrl);
                client.Timeout = Timeout.InfiniteTimeSpan;
            })
            .AddHttpMessageHandler<AuthDelegatingHandler>();

            // "AuthRaw" has no auth handler in its pipeline and caps each request at 300 seconds.
            builder.Services.AddHttpClient("AuthRaw", client =>
            {
                client.BaseAddress = new Uri(apiBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(300);
            });

            builder.Services.AddSingleton<
                RenraVel.Services.Api.IAuthRefreshClient,
                RenraVel.Services.Api.AuthRefreshClient>();
            TranslationServiceRegistration.AddTranslationCore(services, builder.Configuration);
            #region AI… 5 sec
            // ===============================
            // Http client registration and AI client setup
            // ===============================
            builder.Services.AddHttpClient("OpenAI", c =>
            {
                // The trailing slash matters: relative paths such as "responses" resolve under
                // /v1/ rather than replacing it.
                c.BaseAddress = new Uri("https://api.openai.com/v1/");
                c.Timeout = Timeout.InfiniteTimeSpan;
            })
            .AddPolicyHandler(Polly.Extensions.Http.HttpPolicyExtensions
                .HandleTransientHttpError()
                .OrResult(msg => msg.StatusCode == System.Net.HttpStatusCode.TooManyRequests)
                .WaitAndRetryAsync(
                    retryCount: 5,
                    sleepDurationProvider: retry => TimeSpan.FromSeconds(Math.Pow(2, retry))))
            .ConfigurePrimaryHttpMessageHandler(() => new SocketsHttpHandler
            {
                UseProxy = false,
                AutomaticDecompression = System.Net.DecompressionMethods.GZip
                                       | System.Net.DecompressionMethods.Deflate
            });

            builder.Services.AddSingleton<AIClient>(sp =>
            {
                var http = sp.GetRequiredService<IHttpClientFactory>().CreateClient("OpenAI");
                // The key comes only from the environment and is handed on as-is, including null
                // when the variable is unset.
                var apiKey = Environment.GetEnvironmentVariable("OPENAI_API_KEY");
                return new AIClient(http, apiKey);
            });
            builder.Services.Configure<AiOptions>(builder.Configuration.GetSection("AI"));
            builder.Services.AddSingleton<RenraVel.Services.IAiResponsesRunnerFactory, RenraVel.Services.AiResponsesRunnerFactory>();
            #endregion AI… 5 sec
            builder.Services.AddSingleton<RenraVel.Infrastructure.IAppNavigator, RenraVel.Infrastructure.AppNavigator>();

            services.AddScoped<IPronunciationApiClient, PronunciationApiClient>();
            builder.Services.AddSingleton<TtsApiClient>();
            builder.Services.AddSingleton<IAdminMembersApi, AdminMembersApi>();
            builder.Services.AddSingleton<IUserCreditApiClient, UserCreditApiClient>();
            services.AddScoped<ILanguageApiClient, LanguageApiClient>();
            services.AddScoped<IUserLanguageApiClient, UserLanguageApiClient>();
            services.AddScoped<ISubscriptionApiClient, SubscriptionApiClient>();

            builder.Services.AddSingleton<IFriendApiClient, FriendApiClient>();
            builder.Services.AddSingleton<IFriendLinkApiClient, FriendLinkApiClient>();
            builder.Services.AddSingleton<ILessonApiClient, LessonApiClient>();
            builder.Services.AddSingleton<ILessonItemApiClient, LessonItemApiClient>();
            builder.Services.AddScoped<IUserItemOverridesApiClient, UserItemOverridesApiClient>();

            builder.Services.AddScoped<ITranslationApiClient, TranslationApiClient>();
            builder.Services.AddScoped<IWordLexemeApiClient, WordLexemeApiClient>();
            builder.Services.AddScoped<IWordApiClient, WordApiClient>();
            builder.Services.AddScoped<IWordFormApiClient, WordFormApiClient>();
            builder.Services.AddScoped<INativeOverridesApiClient, NativeOverridesApiClient>();

            builder.Services.AddSingleton<IUserLessonLinkApiClient, UserLessonLinkApiClient>();
            builder.Services.AddSingleton<IUserNoteApiClient, UserNoteApiClient>();
            builder.Services.AddSingleton<ILessonShareApiClient, LessonShareApiClient>();

            builder.Services.AddSingleton<ILearningBookApiClient, LearningBookApiClient>();
            builder.Services.AddSingleton<ILearningItemApiClient, LearningItemApiClient>();


            builder.Services.AddSingleton<ISrsStateApiClient, SrsStateApiClient>();
            builder.Services.AddSingleton<IFlashcardHistoryApiClient, FlashcardHistoryApiClient>();
            builder.Services.AddSingleton(sp => Refit.RestService.For<IUserSpeakingLearningInfoServices>(sp.GetRequiredService<IHttpClientFactory>().CreateClient("Cloud")));
            builder.Services.AddSingleton<AuthHelper>();
            builder.Services.AddMemoryCache();
            builder.Services.AddScoped<IOfficialLessonReadService, OfficialLessonReadService>();
            builder.Services.AddSingleton<INavigationService, NavigationServicex>();

            services.AddSingleton<ITranslatorProviderFactory, TranslatorProviderFactory>();
            services.AddTransient<OpenAiTranslatorProviderDirect>();
            services.AddTransient<AzureTranslatorProviderDirect>();

            services.AddScoped<ITranslatorExtrasClient, TranslatorExtrasClient>();
            services.AddScoped<ITranslatedTextCacheRepository, TranslatedTextCacheLocalRepository>();
            services.AddScoped<ILexemeGradeApiClient, LexemeGradeApiClient>();
            services.AddScoped<DictionaryWriter>();

            ////////////////////////////////
            /// LOCAL DB AND DB CONTEXT as the cache layer for posting data to remote APIs
            /// 
            string dbPath ="";


             var folder = "db";
            // A localhost API uses the "db_test" folder, so test data never shares a file with
            // data from the real server.
            if (apiBaseUrl.Contains("localhost"))
            {
                folder = "db_test";
            }
                // Folder không bị iCloud đụng
                var appDataDir = Path.Combine(
                    Microsoft.Maui.Storage.FileSystem.AppDataDirectory,
                    folder);

                Directory.CreateDirectory(appDataDir);
                // The reset at startup, both context registrations and ForceResetLocalDbAsync all
                // use this one path.
                dbPath = Path.Combine(appDataDir, "ECKODB.db3");




            // The flag is left over from a run whose migration failed. The file is deleted here,
            // before any context has opened it, so nothing holds a lock on it yet. It is cleared
            // only if the file is really gone.
            if (AppSettings.MigratedFailed)
            {
                LogHelper.Info("MigratedFailed delete file");
                File.Delete(dbPath);
                if (!File.Exists(dbPath))
                    AppSettings.MigratedFailed = false;
            }




            // The scoped context carries the migrations assembly and is the one used to migrate.
            builder.Services.AddDbContext<LocalDbContext>(options =>
                options.UseSqlite($"Data Source={dbPath}",
                x => x.MigrationsAssembly("Zalrator.Migrations.Sqlite")), ServiceLifetime.Scoped, ServiceLifetime.Scoped);

            // The factory context has no migrations assembly set, so contexts it creates do not
            // know the migrations in that assembly and are not used to migrate.
            builder.Services.AddDbContextFactory<LocalDbContext>(options =>
                options.UseSqlite($"Data Source={dbPath}"), ServiceLifetime.Singleton);




            RenraVel.Domain.DataRegistration.AddDataEf(services);

            #endregion [ Sercurity,  Http client registration and AI client setup ]
            #region Sync registration
            services.AddSingleton<IBaseApiClient, BaseApiClient>();
            services.AddSingleton<AuthSessionManager>();



            services.AddScoped<ILocalRepository, LocalRepository>();
            // Open generic registration: each ISyncStateRepository<T> resolves to
            // SyncStateRepository<T> for the same T.
            services.AddScoped(typeof(ISyncStateRepository<>), typeof(SyncStateRepository<>));

            builder.Services.AddScoped<IUpSyncApiClient, UpSyncApiClient>();
            builder.Services.AddScoped<ISyncQueueRepository, SyncQueueRepository>();

            // Each sync service is registered twice, once under its own interface and once as
            // IEntitySyncService. The two registrations give separate instances in a scope.
            // Resolving IEnumerable<IEntitySyncService> returns all of them in registration order.
            // Resolving a single IEntitySyncService returns only the last one registered.
            builder.Services.AddScoped<ISyncService, MainSyncService>();
            builder.Services.AddSingleton<ICatalogSyncService, CatalogSyncService>();
            builder.Services.AddScoped<IEntitySyncService, FriendSyncService>();
            builder.Services.AddScoped<IFriendSyncService, FriendSyncService>();


            builder.Services.AddScoped<ILessonSyncService, LessonSyncService>();
            builder.Services.AddScoped<IEntitySyncService, LessonSyncService>();
            builder.Services.AddScoped<ILessonItemSyncService, LessonItemSyncService>();
            builder.Services.AddScoped<IEntitySyncService, LessonItemSyncService>();
            builder.Services.AddScoped<ILessonItemOverridesSyncService, LessonItemOverridesSyncService>();
            builder.Services.AddScoped<IEntitySyncService, LessonItemOverridesSyncService>();


            builder.Services.AddScoped<ITranslationSyncService, TranslationSyncService>();
            builder.Services.AddScoped<IEntitySyncService, TranslationSyncService>();
            builder.Services.AddScoped<IWordLexemeSyncService, WordLexemeSyncService>();
            builder.Services.AddScoped<IEntitySyncService, WordLexemeSyncService>();
            builder.Services.AddScoped<IWordSyncService, WordSyncService>();
            builder.Services.AddScoped<IEntitySyncService, WordSyncService>();
            builder.Services.AddScoped<IWordFormSyncService, WordFormSyncService>();
            builder.Services.AddScoped<IEntitySyncService, WordFormSyncService>();

            builder.Services.AddScoped<IUserLessonLinkSyncService, UserLessonLinkSyncService>();
            builder.Services.AddScoped<IEntitySyncService, UserLessonLinkSyncService>();
            builder.Services.AddScoped<IUserNoteSyncService, UserNoteSyncService>();
            builder.Services.AddScoped<IEntitySyncService, UserNoteSyncService>();
            builder.Services.AddScoped<ILessonShareSyncService, LessonShareSyncService>();
            builder.Services.AddScoped<IEntitySyncService, LessonShareSyncService>();

            builder.Services.AddScoped<ILearningBookSyncService, LearningBookSyncService>();
            builder.Services.AddScoped<IEntitySyncService, LearningBookSyncService>();
            builder.Services.AddScoped<ILearningItemSyncService, LearningItemSyncService>();
            builder.Services.AddScoped<IEntitySyncService, LearningItemSyncService>();

            builder.Services.AddScoped<ISrsStateSyncService, SrsStateSyncService>();
            builder.Services.AddScoped<IEntitySyncService, SrsStateSyncService>();
            builder.Services.AddScoped<IFlashcardHistorySyncService, FlashcardHistorySyncService>();
            builder.Services.AddScoped<IEntitySyncService, FlashcardHistorySyncService>();

            // IUserLanguageRepository is registered again further down. A single resolution
            // returns the last registration, the sync wrapper; this singleton appears only when
            // all registrations are enumerated.
            builder.Services.AddSingleton<IUserLanguageRepository, Zalrator.Data.Repositories.UserLanguageLocalRepository>();
            builder.Services.AddScoped<IUserLanguageSyncService, UserLanguageSyncService>();
            builder.Services.AddScoped<IEntitySyncService, UserLanguageSyncService>();
            builder.Services.AddScoped<Zalrator.Data.Repositories.UserLanguageLocalRepository>();

            // Wraps the local repository so that writes also reach the sync queue and the API
            // client, all resolved from the same scope.
            builder.Services.AddScoped<IUserLanguageRepository>(sp =>
            new UserLanguageRepositoryWithSync(
                sp.GetRequiredService<Zalrator.Data.Repositories.UserLanguageLocalRepository>(),
                sp.GetRequiredService<ISyncQueueRepository>(),
                sp.GetRequiredService<IUserLanguageApiClient>()
            ));

            builder.Services.AddHttpClient<YouTubeApiClient>(client =>
            {
                client.BaseAddress = new Uri(apiBaseUrl);
            });
            services.AddScoped<ICloudReviewApi, CloudReviewApi>();
            services.AddScoped<IFriendLinkRepository, FriendLinkLocalRepository>();
            services.AddScoped<IFriendRepository, FriendLocalRepository>();





            #endregion Sync registration
            #region [ ZALRATOR - SQLite database context registration and localization support ]

            #region SingleTons

            // Local services, view models, pages




            builder.Services.AddSingleton<DatabaseSeeder>();
            builder.Services.AddSingleton<IGlobalErrorHub, GlobalErrorHub>();
            builder.Services.AddScoped<ISessionIdProvider, RenraVel.Infrastructure.SessionIdProvider>();
            builder.Services.AddScoped<RenraVel.Services.LocalServices.IFriendLocalService, RenraVel.Services.LocalServices.FriendLocalService>();




            // This repeats the registration above, and the later one is what a single resolution
            // returns.
            builder.Services.AddScoped<RenraVel.Services.LocalServices.IFriendLocalService, FriendLocalService>();
            builder.Services.AddScoped<RenraVel.Services.IUserNoteLocalService, UserNoteLocalService>();
            builder.Services.AddScoped<RenraVel.Services.LocalServices.ILessonLocalService, LessonLocalService>();
            builder.Services.AddScoped<RenraVel.Services.LocalServices.ILessonItemLocalService, LessonItemLocalService>();

            builder.Services.AddScoped<RenraVel.Services.IWordService, RenraVel.Services.WordService>();
            builder.Services.AddScoped<RenraVel.Services.IWordFormService, WordFormService>();
            builder.Services.AddScoped<RenraVel.Services.IWordPhraseService, WordPhraseService>();
            builder.Services.AddScoped<RenraVel.Services.IWordSentenceService, WordSentenceService>();
            builder.Services.AddScoped<RenraVel.Services.ITranslationService, TranslationService>();
            builder.Services.AddScoped<SavedSenseService>();

            builder.Services.AddScoped<RenraVel.Services.LocalServices.IUserLessonLinkLocalService, UserLessonLinkLocalService>();
            builder.Services.AddScoped<RenraVel.Domain.IUserItemViewResolver, RenraVel.Domain.UserItemViewResolver>();
            builder.Services.AddScoped<IUserItemViewWriter, RenraVel.Services.UserItemViewLocalWriter>();

            builder.Services.AddScoped<RenraVel.Services.ILessonShareLocalService, LessonShareLocalService>();

            builder.Services.AddTransient<MyPublishedItem>();
            // Each call to the injected Func returns a new MyPublishedItem, because the item is
            // transient.
            builder.Services.AddTransient<Func<MyPublishedItem>>(sp => () => sp.GetRequiredService<MyPublishedItem>());
            builder.Services.AddScoped<ILearningBookLocalService, LearningBookLocalService>();
            builder.Services.AddScoped<RenraVel.Services.ILearningItemLocalService, LearningItemLocalService>();
            builder.Services.AddScoped<RenraVel.Services.IGrammarService, GrammarService>();
            builder.Services.AddScoped<RenraVel.Services.ILessonArtifactService, LessonArtifactService>();
            builder.Services.AddScoped<RenraVel.Repositories.ILessonArtifactRepository, RenraVel.Repositories.LessonArtifactRepository>();
            builder.Services.AddScoped<IAIGrammarArtifactService, AIGrammarArtifactService>();

            builder.Services.AddScoped<RenraVel.Services.IGrammarTopicService, GrammarTopicService>();
            builder.Services.AddScoped<RenraVel.Services.IGrammarUnitService, GrammarUnitService>();

            builder.Services.AddScoped<RenraVel.Services.IFlashcardHistoryService, FlashcardHistoryService>();
            builder.Services.AddScoped<Zalrator.Domain.Interfaces.ISavedSenseLocalRepository, RenraVel.Services.LocalRepositories.SavedSenseLocalRepository>();
            builder.Services.AddScoped<RenraVel.Services.IQuizService, RenraVel.Services.QuizService>();
            builder.Services.AddScoped<RenraVel.Services.ISrsStateLocalService, RenraVel.Services.SrsStateLocalService>();
            builder.Services.AddScoped<RenraVel.Services.ISrsQuizSummaryService, RenraVel.Services.SrsQuizSummaryService>();
            builder.Services.AddScoped<RenraVel.Services.ISrsSettingLocalService, RenraVel.Services.SrsSettingLocalService>();
            builder.Services.AddScoped<RenraVel.Services.IFlashcardService, RenraVel.Services.FlashcardService>();
            builder.Services.AddSingleton<RenraVel.Services.Sync.IUploadSyncService, RenraVel.Services.Sync.UploadSyncService>();
            builder.Services.AddScoped<RenraVel.Services.IQuizQuestionService, RenraVel.Services.QuizQuestionService>();
            services.AddSingleton<IStudyRunCoordinator, StudyRunCoordinator>();
            services.AddSingleton<IStudyNavigator, StudyNavigator>();


            builder.Services.AddScoped<RenraVel.Services.IGrammarBookReviewService, RenraVel.Services.GrammarBookReviewService>();

            // ===============================
            // AI business services
            // ===============================
            builder.Services.AddScoped<IAILanguageLevelResponsesService, AILanguageLevelResponsesService>();
            builder.Services.AddScoped<IAIChunkingService, AIChunkingService>();
            builder.Services.AddScoped<IAIWordResponsesService, AIWordResponsesService>();
            builder.Services.AddScoped<IAIPhraseResponsesService, AIPhraseResponsesService>();
            builder.Services.AddScoped<IAIGrammarResponsesService, AIGrammarResponsesService>();

            // The plugin's shared AudioManager instance is registered as-is, not created by the
            // container.
            builder.Services.AddSingleton(AudioManager.Current);
            builder.Services.AddSingleton<IAudioService, AudioService>();
            builder.Services.AddTransient<AudioRecorderCustomService>();
            builder.Services.AddSingleton<TTSService>();
            builder.Services.AddScoped<AudioManagerService>();
            builder.Services.AddSingleton<LanguageService>();
            services.AddSingleton<IFilePickerService, FilePickerService>();
            builder.Services.AddScoped<ImportLessonService>();
            builder.Services.AddScoped<RenraVel.Services.Translations.WordLocalizationService>();

            builder.Services.AddScoped<RenraVel.Services.Translations.WordPhraseLocalizationService>();
            builder.Services.AddScoped<RenraVel.Services.Admin.BackfillLocalizationsService>();
            services.AddSingleton<IHtmlDomTranslator, HtmlDomTranslator>();

            builder.Services.AddScoped<RenraVel.Services.Translations.GrammarLocalizationService>();
            builder.Services.AddScoped<RenraVel.Services.Translations.ILessonLocalizationService,
                RenraVel.Services.Translations.LessonLocalizationService>();

            builder.Services.AddScoped<RenraVel.Services.Remote.IUsageLogApiClient, RenraVel.Services.Remote.UsageApiClient>();

            // register low-level point first
            builder.Services.AddScoped<IWordSegmenter, WordSegmenterRouter>();

            builder.Services.AddScoped<ISrsCalendarRepository, SrsCalendarLocalRepository>();
            builder.Services.AddScoped<ISrsCalendarService, SrsCalendarService>();
            #endregion
            #region Transients

            builder.Services.AddTransient<BootstrapViewModel>();
            // Singleton view models keep their state across navigation for the whole app lifetime;
            // transient ones start fresh on every resolve.
            builder.Services.AddSingleton<LoginViewModel>();
            builder.Services.AddSingleton<RegisterViewModel>();
            builder.Services.AddSingleton<InvitationViewModel>();
            builder.Services.AddSingleton<MyProfileViewModel>();
            builder.Services.AddSingleton<ForgetPasswordViewModel>();
            builder.Services.AddSingleton<EmailVerifyViewModel>();
            builder.Services.AddSingleton<ChangePasswordViewModel>();
            builder.Services.AddSingleton<ForgetPasswordViewModel>();
            builder.Services.AddSingleton<MembersViewModel>();
            builder.Services.AddSingleton<MemberDetailViewModel>();

            builder.Services.AddScoped<SubscriptionViewModel>();

            builder.Services.AddTransient<LessonViewModel>();

            builder.Services.AddTransient<RenraVel.ViewModels.LessonItemViewModel>();

            builder.Services.AddSingleton<SettingViewModel>();
            builder.Services.AddSingleton<AppLanguageListViewModel>();
            builder.Services.AddSingleton<TargetLanguageListViewModel>();
            builder.Services.AddSingleton<NativeLanguageListViewModel>();
            builder.Services.AddScoped<RecordingViewModel>();

            builder.Services.AddScoped<SaveAudioViewModel>();
            builder.Services.AddScoped<AudioManagerViewModel>();
            builder.Services.AddTransient<ImportLessonViewModel>();
            builder.Services.AddTransient<ImportWordViewModel>();
            builder.Services.AddScoped<ImportYTSubtitleViewModel>();

            builder.Services.AddScoped<GrammarViewModel>();
            builder.Services.AddScoped<FlashcardViewModel>();
            builder.Services.AddScoped<LearningItemViewModel>();
            builder.Services.AddScoped<LearningBookViewModel>();

            builder.Services.AddScoped<QuizViewModel>();
            builder.Services.AddScoped<FlashcardQuizViewModel>();
            builder.Services.AddScoped<SrsCalendardViewModel>();
            builder.Services.AddTransient<MyPublishedViewModel>();
            builder.Services.AddTransient<LessonShareViewModel>();
            builder.Services.AddTransient<MyFriendsViewModel>();
            builder.Services.AddTransient<ShareToFriendViewModel>();
            builder.Services.AddScoped<UserNoteViewModel>();

            builder.Services.AddScoped<LessonItemPronViewModel>();
            builder.Services.AddTransient<HistoryPageViewModel>();
            builder.Services.AddTransient<ExamReviewPageViewModel>();
            builder.Services.AddTransient<CheckItemTableViewModel>();
            builder.Services.AddTransient<OfficialLessonListViewModel>();
            #endregion
            #region Pages
            builder.Services.AddTransient<BootstrapPage>();
            builder.Services.AddSingleton<LoginPage>();
            builder.Services.AddSingleton<ForgetPasswordPage>();

            builder.Services.AddTransient<LessonPage>();
            builder.Services.AddTransient<LessonItemPage>();
            builder.Services.AddScoped<RecordingPage>();
            builder.Services.AddSingleton<SettingPage>();
            builder.Services.AddTransient<LogViewerPage>();
            builder.Services.AddTransient<SaveAudioPage>();
            builder.Services.AddTransient<AudioManagerPage>();
            builder.Services.AddTransient<ImportLessonPage>();
            builder.Services.AddTransient<ImportWordPage>();

            builder.Services.AddTransient<GrammarPage>();
            builder.Services.AddTransient<FlashcardPage>();
            builder.Services.AddTransient<LearningItemPage>();
            builder.Services.AddScoped<LearningBookPopup>();
            builder.Services.AddTransient<MyPublishedPage>();
            builder.Services.AddTransient<LessonSharePage>();
            builder.Services.AddTransient<MyFriendsPage>();
            builder.Services.AddTransient<ShareToFriendPage>();
            builder.Services.AddTransient<MembersPage>();
            builder.Services.AddTransient<MyProfilePage>();

            // Pages that AppShell routes or a navigation call names.
            builder.Services.AddTransient<RegisterPage>();
            builder.Services.AddTransient<EmailVerifyPage>();
            builder.Services.AddTransient<ChangePasswordPage>();
            builder.Services.AddTransient<AppLanguageListPage>();
            builder.Services.AddTransient<TargetLanguageListPage>();
            builder.Services.AddTransient<NativeLanguageListPage>();
            builder.Services.AddTransient<LessonListPage>();
            builder.Services.AddTransient<TabletHostPage>();
            builder.Services.AddTransient<YTPlayerPage>();
            builder.Services.AddTransient<UserNotePage>();
            builder.Services.AddTransient<LessonItemPronPage>();
            builder.Services.AddTransient<ImportYTSubtitlePage>();
            builder.Services.AddTransient<QuizPage>();
            builder.Services.AddTransient<FlashcardQuizPage>();
            builder.Services.AddTransient<SrsCalendardPage>();
            builder.Services.AddTransient<MemberDetailPage>();
            builder.Services.AddTransient<SubscriptionPage>();
            builder.Services.AddTransient<InvitationPage>();
            builder.Services.AddTransient<MainPage>();
            builder.Services.AddTransient<HistoryPage>();
            builder.Services.AddTransient<ExamReviewPage>();
            builder.Services.AddTransient<CheckItemTablePage>();
            #endregion
            #endregion
            builder.Services.AddLocalization(options => { options.ResourcesPath = "Strings/Resources"; });


            builder.Services.AddSingleton<AppShell>();
            builder.Services.AddSingleton<App>();

            // After Build no more services can be registered. Everything below only resolves
            // services.
            MauiApp app = builder.Build();

            try
            {

                // Skipped when the flag is still set, which happens when the earlier delete left
                // the file in place. In that case no migration or seeding runs on this launch.
                if (!AppSettings.MigratedFailed)
                {



                    // Migration and seeding block startup synchronously, using the scoped context
                    // that knows the migrations assembly.
                    using (var scope = app.Services.CreateAsyncScope())
                    {
                        var provider = scope.ServiceProvider;
                        using (var db = provider.GetRequiredService<LocalDbContext>())
                        {
                            db.Database.MigrateAsync().GetAwaiter().GetResult();

                            var seeder = provider.GetRequiredService<DatabaseSeeder>();
                            seeder.SeedAsync().GetAwaiter().GetResult();
                        }


                    }

                    // Reached only after both migration and seeding finish without throwing.
                    AppSettings.MigratedFailed = false;
                }
            }
            catch (Exception)
            {
                // The flag is stored before the retry. If the retry also fails, the next launch
                // deletes the file at startup.
                AppSettings.MigratedFailed = true;
                // Run off the UI thread's context: its delays would otherwise wait for the blocked
                // UI thread.
                Task.Run(() => ForceResetLocalDbAsync(dbPath)).GetAwaiter().GetResult();
                // A new scope and context for the retry. An exception from this second attempt is
                // not caught and leaves CreateMauiApp.
                using (var scope = app.Services.CreateAsyncScope())
                {
                    var provider = scope.ServiceProvider;
                    using (var db = provider.GetRequiredService<LocalDbContext>())
                    {
                        db.Database.MigrateAsync().GetAwaiter().GetResult();

                        var seeder = provider.GetRequiredService<DatabaseSeeder>();
                        seeder.SeedAsync().GetAwaiter().GetResult();
                    }


                }
                AppSettings.MigratedFailed = false;
            }

            // Applied after the database work, on both the success path and the recovery path.
            AppSettings.ApplyLanguage();


            return app;

        }
        /// <summary>
        /// Output is lowercase hex with no separators. The cipher bytes come in 16-byte blocks, so
        /// the result is always a multiple of 32 characters: a 5-byte plaintext gives one padded
        /// block, 32 hex characters. Key and IV lengths are not checked here; the Aes setters throw
        /// for invalid sizes.
        /// </summary>
        private static string EncryptAes256(string plainText, string key, string iv)
        {
            // Same CBC/PKCS7 settings as DecryptAes256. Changing either method alone makes earlier
            // output unreadable.
            using var aes = System.Security.Cryptography.Aes.Create();
            aes.Key = System.Text.Encoding.UTF8.GetBytes(key);
            aes.IV = System.Text.Encoding.UTF8.GetBytes(iv);
            aes.Mode = System.Security.Cryptography.CipherMode.CBC;
            aes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

            var encryptor = aes.CreateEncryptor();
            var bytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            var cipherBytes = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
            return BitConverter.ToString(cipherBytes).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// Reverses EncryptAes256. The input is hex text, and key and IV are plain strings whose
        /// UTF-8 bytes become the AES key and IV.
        /// </summary>
        private static string DecryptAes256(string hexCipherText, string key, string iv)
        {
            if (string.IsNullOrWhiteSpace(hexCipherText))
                throw new ArgumentException("TradeInfo is empty.");

            // The checks count characters, while AES needs exactly 32 key bytes and 16 IV bytes.
            // The two counts agree only when every character encodes to a single UTF-8 byte.
            if (string.IsNullOrWhiteSpace(key) || key.Length != 32)
                throw new ArgumentException($"AES key must be 32 chars (32 bytes in UTF-8). keyLen={key?.Length}");

            if (string.IsNullOrWhiteSpace(iv) || iv.Length != 16)
                throw new ArgumentException($"AES IV must be 16 chars (16 bytes in UTF-8). ivLen={iv?.Length}");

            // normalize hex: remove spaces/0x, keep only 0-9a-f
            var hex = (hexCipherText ?? "").Trim();
            // Every character that is not 0-9, a-f or A-F is dropped, so spaces, dashes and line
            // breaks in the input are ignored.
            hex = new string(hex.Where(Uri.IsHexDigit).ToArray());

            // must be even length for hex-byte conversion
            if (hex.Length % 2 != 0)
                throw new FormatException($"TradeInfo hex length must be even. len={hex.Length}");

            // Convert.FromHexString accepts upper and lower case and yields one byte per two
            // characters, for example "0aff" gives 0x0A 0xFF.
            var cipherBytes = Convert.FromHexString(hex);

            using var aes = System.Security.Cryptography.Aes.Create();
            aes.Key = System.Text.Encoding.UTF8.GetBytes(key);
            aes.IV = System.Text.Encoding.UTF8.GetBytes(iv);
            aes.Mode = System.Security.Cryptography.CipherMode.CBC;
            aes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

            using var decryptor = aes.CreateDecryptor();
            // CBC with PKCS7 removes the padding here. A wrong key or IV, or truncated cipher
            // bytes, normally raise CryptographicException on the padding check.
            var bytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
            // The decrypted bytes are read as UTF-8, matching the encoding EncryptAes256 uses on
            // the way in.
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Makes the database file removable, then deletes it. First it closes pooled SQLite
        /// connections and runs the garbage collector so that unreferenced connections release
        /// their file handles. It then tries the delete up to 10 times. If the file still exists
        /// after that, it is renamed aside so that the next open creates a new database.
        /// </summary>
        public static async Task ForceResetLocalDbAsync(string dbPath)
        {
            // Pooled SQLite connections keep the file handle open after Close, and on Windows a
            // file with an open handle cannot be deleted.
            SqliteConnection.ClearAllPools();
            // Collect, wait for finalizers, collect again. Connections that were never disposed
            // get finalized and close their handles before the first delete attempt.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            // At most 10 attempts. Each failed attempt adds a 200 ms wait plus another collection,
            // so about 2 seconds in the worst case before falling back to the rename.
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    if (File.Exists(dbPath))
                    {
                        File.Delete(dbPath);
                    }
                    Task.Delay(1000);
                    if (!File.Exists(dbPath)) { LogHelper.Info($"migrations fallbakk ok {i}"); }
                    // Returns after the first attempt that throws nothing, whether or not the file
                    // existed beforehand.
                    return;
                }
                catch (IOException)
                {
                    SqliteConnection.ClearAllPools();
                    await Task.Delay(200);
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                catch (UnauthorizedAccessException)
                {
                    SqliteConnection.ClearAllPools();
                    await Task.Delay(200);
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            // Reached only when every attempt threw. The bad file keeps its data under the name
            // dbPath + ".bad_" + a UTC "yyyyMMdd_HHmmss" stamp. File.Move can also throw if the
            // handle is still held.
            if (File.Exists(dbPath))
            {
                var backup = dbPath + ".bad_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");
                File.Move(dbPath, backup);
            }

        }


    }

}

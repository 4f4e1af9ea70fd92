/*
 * Opens the page that matches a study step. Quiz steps resolve a view model from the service
 * provider, navigate to the page, and then initialize the view model with the UID that the step
 * carries. A Done step, or any unrecognized kind, shows a completion alert and returns to the
 * learning-item route.
 */
using RenraVel.ViewModels;
using RenraVel.Views;
using Microsoft.Extensions.DependencyInjection;

namespace RenraVel.Services.Study;

public class StudyNavigator : IStudyNavigator
{
    private readonly IServiceProvider _sp;

    public StudyNavigator(IServiceProvider sp)
    {
        _sp = sp;
    }

    public async Task GoToAsync(StudyStep step, CancellationToken ct = default)
    {
        switch (step.Kind)
        {
            case StudyStepKind.VocabQuiz:
                var vm = _sp.GetRequiredService<QuizViewModel>();
                var page = new QuizPage(vm);
                // The page is pushed before InitializeAsync, so it is already visible while its
                // session loads, and the token only reaches initialization.
                await Shell.Current.Navigation.PushAsync(page);
                // A VocabQuiz step must carry a SessionUid; the null-forgiving operator passes a
                // missing one straight through to InitializeAsync.
                await vm.InitializeAsync(step.SessionUid!, "Vocab Review", ct);
                break;

            case StudyStepKind.FlashcardQuiz:
                var flashcardVm = _sp.GetRequiredService<FlashcardQuizViewModel>();
                // Unlike the quiz cases, this one navigates by Shell route and hands the view
                // model over as the "ViewModel" navigation parameter.
                await Shell.Current.GoToAsync(
                    "/FlashcardQuizPage",
                    true,
                    new Dictionary<string, object>
                    {
                        { "ViewModel", flashcardVm }
                    });
                // Flashcards are initialized from the step's LearningBookUid rather than from a
                // session UID.
                await flashcardVm.InitializeAsync(step.LearningBookUid!, ct);  
                break;

            case StudyStepKind.GrammarQuiz:
                var quizVm = _sp.GetRequiredService<QuizViewModel>();
                var quizPage = new QuizPage(quizVm);
                await Shell.Current.Navigation.PushAsync(quizPage);
                await quizVm.InitializeAsync(step.SessionUid!, "Grammar Review", ct);
                break;

            case StudyStepKind.Done:
            default:
                await Shell.Current.DisplayAlertAsync(
                    "Review",
                    "All done 🎉",
                    "OK");
                // The "///" prefix makes this an absolute Shell route, which replaces the
                // navigation stack instead of pushing onto it.
                await Shell.Current.GoToAsync("///LearningItemPage");
                break;
        }
    }
}

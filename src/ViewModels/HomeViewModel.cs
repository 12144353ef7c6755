/*
 * Feeds the home page. RefreshAsync reads the profile for the title and greeting, then the ordered
 * steps for the progress line and the next step to do. Ticking that step's Done box saves it as
 * complete and refreshes, which brings up the following step; the other commands jump to sections.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LeftForYou.Data;
using LeftForYou.Diagnostics;
using LeftForYou.Models;
using LeftForYou.Services;

namespace LeftForYou.ViewModels;

public partial class HomeViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private GuideStep? _nextStep;

    [ObservableProperty]
    private string welcomeTitle = string.Empty;

    [ObservableProperty]
    private string greeting = string.Empty;

    [ObservableProperty]
    private string welcomeMessage = string.Empty;

    [ObservableProperty]
    private string progressText = string.Empty;

    [ObservableProperty]
    private string nextStepTitle = string.Empty;

    [ObservableProperty]
    private string nextStepBody = string.Empty;

    [ObservableProperty]
    private bool hasNextStep;

    [ObservableProperty]
    private bool nextStepChecked;

    public string VersionText => $"Version {AppInfo.VersionString}";

    public HomeViewModel(AppDatabase database)
    {
        _database = database;
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        var profile = await _database.GetProfileAsync();
        WelcomeTitle = string.IsNullOrWhiteSpace(profile.WelcomeTitle) ? AppConfig.AppName : profile.WelcomeTitle;
        // For example, recipient "Sam" and author "Jo" give "For Sam, from Jo"; with no author the
        // greeting is just "For Sam", and with no recipient it is empty.
        Greeting = string.IsNullOrWhiteSpace(profile.RecipientName)
            ? string.Empty
            : string.IsNullOrWhiteSpace(profile.AuthorName)
                ? $"For {profile.RecipientName}"
                : $"For {profile.RecipientName}, from {profile.AuthorName}";
        WelcomeMessage = profile.WelcomeMessage;

        // The next step is the first one, in order, that is not done yet.
        var steps = await _database.GetGuideStepsAsync();
        // For example, with 5 steps of which 2 are complete, this reads "2 of 5 steps done".
        ProgressText = $"{steps.Count(s => s.IsCompleted)} of {steps.Count} steps done";
        _nextStep = steps.FirstOrDefault(s => !s.IsCompleted);
        HasNextStep = _nextStep is not null;
        NextStepTitle = _nextStep?.Title ?? string.Empty;
        NextStepBody = _nextStep?.Body ?? string.Empty;
        ClientContext.Current.EntryId = _nextStep?.Id;
        // Cleared after every refresh so the box starts unticked for the newly shown step; setting
        // it to false does not complete anything.
        NextStepChecked = false;
    }

    /// <summary>Ticking Done marks the shown step complete and moves on to the next.</summary>
    partial void OnNextStepCheckedChanged(bool value)
    {
        // Only a tick (true) with a step on show does anything, and the save and refresh run
        // without being awaited.
        if (value && _nextStep is { } step)
            _ = CompleteAsync(step);
    }

    private async Task CompleteAsync(GuideStep step)
    {
        step.IsCompleted = true;
        await _database.SaveStepAsync(step);
        await RefreshAsync();
    }

    [RelayCommand]
    private Task OpenStepsAsync() => GuideNavigation.StepsAsync();

    [RelayCommand]
    private Task OpenAccountsAsync() => GuideNavigation.AccountsAsync();

    [RelayCommand]
    private Task OpenDocumentsAsync() => GuideNavigation.FilesAsync();

    [RelayCommand]
    private Task OpenContactsAsync() => GuideNavigation.ContactsAsync();
}

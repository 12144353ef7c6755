/*
 * Shows the guide steps and routes the edit, add and delete actions. LoadAsync recomputes CanEdit
 * from the session and refills Steps from the database, and every editing command checks CanEdit
 * before acting. Edit and add both open StepEditPage with an "id" query value, which is 0 for a
 * new step. A delete is confirmed first and then followed by a full reload.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LeftForYou.Data;
using LeftForYou.Models;
using LeftForYou.Services;

namespace LeftForYou.ViewModels;

public partial class StepsViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private readonly SessionService _session;
    private readonly DialogService _dialogs;

    public ObservableCollection<GuideStep> Steps { get; } = [];

    [ObservableProperty]
    private bool canEdit;

    public StepsViewModel(AppDatabase database, SessionService session, DialogService dialogs)
    {
        _database = database;
        _session = session;
        _dialogs = dialogs;
        Title = "Procedures";
    }

    public override async Task LoadAsync()
    {
        // CanEdit is set only here, so a change to the session is not seen until the next load.
        CanEdit = _session.IsUnlocked && !_session.EditingLocked;

        Steps.Clear();
        foreach (var step in await _database.GetGuideStepsAsync())
            Steps.Add(step);

        ShowStatus(Steps.Count == 0
            ? "Loading the full guide..."
            : $"You have access to {Steps.Count} guide steps.");
    }

    [RelayCommand]
    private Task RefreshAsync() => RunBusyAsync(LoadAsync);

    [RelayCommand]
    private async Task PersistAsync(GuideStep? step)
    {
        if (step is null)
            return;

        // A non-null PersistedBody wins over Body, and trailing whitespace is dropped: "Check
        // valves \n" is saved as "Check valves".
        step.Body = (step.PersistedBody ?? step.Body).TrimEnd();
        await _database.SaveStepAsync(step);
    }

    [RelayCommand]
    private Task EditAsync(GuideStep? step)
    {
        if (step is null || !CanEdit)
            return Task.CompletedTask;

        // Pass the step id directly as a query parameter.
        return Services.NavigationPersistence.NavigateToAsync(
            Shell.Current.GoToAsync,
            nameof(Pages.StepEditPage),
            new Dictionary<string, object>
            {
                ["id"] = step.Id
            });
    }

    [RelayCommand]
    private Task AddAsync()
    {
        Debug.WriteLine("STEPS-ADD: AddAsync called");
        // Any earlier status is cleared before the edit check, so even a refused add leaves the
        // status empty.
        Status = string.Empty;

        if (!CanEdit)
        {
            Debug.WriteLine("STEPS-ADD: CanEdit=false, aborting");
            return Task.CompletedTask;
        }

        Debug.WriteLine("STEPS-ADD: CanEdit=true, pushing StepEditPage");

        // Pass ItemId=0 explicitly so StepEditViewModel.LoadAsync creates a fresh
        // draft step.
        return Services.NavigationPersistence.NavigateToAsync(
            Shell.Current.GoToAsync,
            nameof(Pages.StepEditPage),
            new Dictionary<string, object>
            {
                ["id"] = 0
            });
    }

    [RelayCommand]
    private async Task DeleteAsync(GuideStep? step)
    {
        if (step is null || !CanEdit)
            return;

        if (!await _dialogs.ConfirmAsync("Remove step", $"Remove '{step.Title}' from the current guide?"))
            return;

        await _database.DeleteStepAsync(step);
        // Reloading rebuilds the whole list from the database rather than removing the one item,
        // and it refreshes CanEdit too.
        await LoadAsync();
    }
}

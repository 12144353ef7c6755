/*
 * Tests that drive the headless app by tapping tabs and buttons, typing into entries, picking from
 * pickers and answering alerts. They check both the page dump that "show" returns and the rows in
 * the database. Db runs database work on the UI thread and blocks until it finishes, and Steps
 * reduces the stored steps to short strings for comparison. An Answer is always queued before the
 * tap that raises the alert it answers.
 */
using HeadlessHost;
using LeftForYou.Data;
using LeftForYou.Models;
using LeftForYou.Services;

namespace LeftForYou.Tests;

/// <summary>The steps list, the step editor and the links in a step's text.</summary>
public class StepsTests
{
    /// <summary>Runs work on the app's database (on the UI thread, as the app does) and waits for it.</summary>
    internal static T Db<T>(HeadlessApp app, Func<AppDatabase, Task<T>> work) =>
        app.Ui.Invoke(() => work(App.Services.GetRequiredService<AppDatabase>())).GetAwaiter().GetResult();

    /// <summary>
    /// The lambda returns 0 only so that this overload can reuse the generic path; that value is
    /// thrown away.
    /// </summary>
    internal static void Db(HeadlessApp app, Func<AppDatabase, Task> work) => Db(app, async db => { await work(db); return 0; });

    /// <summary>
    /// A finished step titled First at order 0 becomes "First@0 done" and an open one at order 1
    /// becomes "Second@1", listed in the order GetGuideStepsAsync returns.
    /// </summary>
    static List<string> Steps(HeadlessApp app) =>
        Db(app, db => db.GetGuideStepsAsync()).Select(s => $"{s.Title}@{s.SortOrder}{(s.IsCompleted ? " done" : "")}").ToList();

    /// <summary>
    /// Adds one account and one contact for link markup to name; the Parse test expects each of
    /// them to get id 1 in the fresh database.
    /// </summary>
    static void SeedLinkTargets(HeadlessApp app) => Db(app, async db =>
    {
        await db.SaveAccountAsync(new AccountEntry { Title = "My Bank", Category = AccountCategories.Banking });
        await db.SaveContactAsync(new PersonContact { Name = "Aunt May" });
    });

    [Fact]
    public void StepsList_ATickStaysAfterLeaving_DeleteAsksFirst()
    {
        using var app = TestApp.StartAtHome();
        Db(app, async db =>
        {
            // The steps are saved out of order, so the list must sort them by SortOrder for First
            // to show above Second.
            await db.SaveStepAsync(new GuideStep { Title = "Second", SortOrder = 1 });
            await db.SaveStepAsync(new GuideStep { Title = "First", SortOrder = 0 });
        });
        app.Tap("Tab: Steps");
        // Find gives the first unticked box, which belongs to First after sorting.
        app.Run($"check {app.Find("CheckBox: [ ]")}");
        // Leaving and reopening the tab rebuilds the list, so the tick must have been stored and
        // not just shown.
        app.Tap("Tab: Home");
        app.Tap("Tab: Steps");
        Assert.Matches(@"CheckBox: \[x\]\n\[\d+\] Label: First\n(.|\n)*CheckBox: \[ \]\n\[\d+\] Label: Second", app.Run("show"));

        // The "no" goes to the confirm alert, and the step must stay unchanged.
        app.Answer("no");
        Assert.Contains("ALERT Remove step | Remove 'First' from the current guide?", app.Tap("Button: 🗑"));
        Assert.Equal(["First@0 done", "Second@1"], Steps(app));
        app.Answer("yes");
        app.Tap("Button: 🗑");
        Assert.DoesNotContain("Label: First", app.Run("show"));
        Assert.Equal(["Second@1"], Steps(app));
    }

    [Fact]
    public void StepEditor_AddsAfterTheHighestOrder_InsertsLinks_EditsAndCancels()
    {
        using var app = TestApp.StartAtHome();
        SeedLinkTargets(app);
        // The highest order is 4, so the new-step editor should fill in 5 as the next order.
        Db(app, db => db.SaveStepAsync(new GuideStep { Title = "Old", SortOrder = 4 }));
        app.Tap("Tab: Steps");
        app.Tap("Button: Add a step");
        var editor = app.Run("show");
        Assert.Contains("== Add step (StepEditPage)", editor);
        Assert.Contains("Entry(): 5", editor);

        app.Type("Entry(What to do)", "Call the bank");
        app.Pick("Picker(Choose an account)", "My Bank");
        app.Tap("Button: Insert account link");
        app.Pick("Picker(Choose a contact)", "Aunt May");
        app.Tap("Button: Insert contact link");
        // Each inserted link goes on its own line of the body as [[kind::title]].
        Assert.Contains("Editor: [[account::My Bank]]\n[[contact::Aunt May]]", app.Run("show"));
        app.Answer("yes");
        Assert.Contains("ALERT Step added", app.Tap("Button: Save step"));
        var step = Db(app, db => db.GetGuideStepsAsync()).Single(s => s.Title == "Call the bank");
        Assert.Equal(("[[account::My Bank]]\n[[contact::Aunt May]]", 5), (step.Body, step.SortOrder));

        // The first pencil belongs to Old, because order 4 sorts before 5; that is why its order
        // field reads 4.
        app.Tap("Button: ✏");
        Assert.Contains("== Edit step (StepEditPage)", app.Run("show"));
        // Setting the order to 9 moves Old below the new step.
        app.Type("Entry(): 4", "9");
        app.Answer("yes");
        app.Tap("Button: Save step");
        Assert.Equal(["Call the bank@5", "Old@9"], Steps(app));

        app.Tap("Button: Add a step");
        app.Type("Entry(What to do)", "Never saved");
        // Cancel returns to the list without saving, so the count stays at two.
        app.Tap("Button: Cancel");
        Assert.Contains("(StepsPage)", app.Run("show"));
        Assert.Equal(2, Steps(app).Count);
    }

    /// <summary>
    /// A blank title is reported before the order is checked. Negative, fractional, non-numeric and
    /// empty orders are all refused, and leading spaces are trimmed, so " Title" and " 3" save as
    /// Title@3.
    /// </summary>
    [Theory]
    [InlineData("", "0", "Step required")]
    [InlineData("Title", "-1", "Invalid order")]
    [InlineData("Title", "2.5", "Invalid order")]
    [InlineData("Title", "x", "Invalid order")]
    [InlineData("Title", "", "Invalid order")]
    [InlineData(" Title", " 3", "Step added")]
    public void StepEditor_NeedsATitleAndAWholeOrderOfZeroOrMore(string title, string order, string alert)
    {
        using var app = TestApp.StartAtHome();
        app.Tap("Tab: Steps");
        app.Tap("Button: Add a step");
        app.Type("Entry(What to do)", title);
        // On an empty list the order field starts at 0.
        app.Type("Entry(): 0", order);
        app.Answer("yes");
        Assert.Contains("ALERT " + alert, app.Tap("Button: Save step"));
        Assert.Equal(alert == "Step added" ? ["Title@3"] : [], Steps(app));
    }

    [Fact]
    public void StepLinks_OpenTheAccountAndTheContact_FromStepsAndHome()
    {
        using var app = TestApp.StartAtHome();
        SeedLinkTargets(app);
        // The body holds two links, and the step keeps the default SortOrder.
        Db(app, db => db.SaveStepAsync(new GuideStep { Title = "Call", Body = "Ring [[account::My Bank]] or [[contact::Aunt May]]." }));
        app.Tap("Tab: Steps");
        // The list shows each link as its title alone, with the markup removed.
        Assert.Contains("Label: Ring My Bank or Aunt May.", app.Run("show"));

        // The account link appears as a tap target and the contact link as a button.
        app.Tap("Tap: My Bank");
        Assert.Contains("== My Bank (AccountDetailPage)", app.Run("show"));
        app.Tap("Button: Back to accounts");
        app.Tap("Button: Aunt May");
        Assert.Contains("(ContactEditPage)", app.Run("show"));
        // The same link also works from the next-step card on Home.
        app.Tap("Tab: Home");
        app.Tap("Tap: My Bank");
        Assert.Contains("== My Bank (AccountDetailPage)", app.Run("show"));
    }

    [Fact]
    public void Parse_SplitsTextAndLinks_AndGivesEachLinkTheIdItNames()
    {
        using var app = TestApp.StartAtHome();
        SeedLinkTargets(app);
        var segments = app.Ui.Invoke(() => StepLinkMarkup.Parse(
            "Ring [[ACCOUNT::My Bank]], [[contact::Aunt May]] [[account::Nobody]] [[account:My Bank]] [[::Plain]]"));

        // Link kinds match whatever their case. A title that names no entry keeps its kind but
        // gets a null id. A single colon is not a link, so it merges with the text around it into
        // one plain segment. An empty kind leaves just the plain title.
        StepLinkSegment[] expected =
        [
            new("Ring ", null, null),
            new("My Bank", StepLinkKind.Account, 1),
            new(", ", null, null),
            new("Aunt May", StepLinkKind.Contact, 1),
            new(" ", null, null),
            new("Nobody", StepLinkKind.Account, null),
            new(" [[account:My Bank]] ", null, null),
            new("Plain", null, null),
        ];
        Assert.Equal(expected, segments);
        // An empty string gives no segments, and text with no links gives one plain segment.
        Assert.Empty(StepLinkMarkup.Parse(""));
        Assert.Equal([new StepLinkSegment("no links", null, null)], StepLinkMarkup.Parse("no links"));
    }
}

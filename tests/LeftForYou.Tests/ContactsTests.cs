/*
 * Drives the Contacts tab of a headless app that starts at Home. xUnit builds a new instance for
 * each test, so every test gets its own app, and Dispose closes it. Tests act through taps and
 * typing, then read the text dump from "show" and also check the AppDatabase taken from
 * App.Services. Seed writes a contact straight to the database and reopens the tab so the list
 * reloads. Fill finds text entries by their numbered lines in the dump. Replies queued with Answer
 * go in before the tap that raises the prompt they answer.
 */
using System.Text.RegularExpressions;
using HeadlessHost;
using LeftForYou.Data;
using LeftForYou.Models;
using LeftForYou.Services;
using Microsoft.Extensions.DependencyInjection;

namespace LeftForYou.Tests;

/// <summary>The people to call and a contact's page, from a new user's start.</summary>
public sealed class ContactsTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so the app already exists when the
    /// constructor taps the Contacts tab.
    /// </summary>
    readonly HeadlessApp app = TestApp.StartAtHome();

    public ContactsTests() => app.Tap("Tab: Contacts");

    public void Dispose() => app.Dispose();

    /// <summary>
    /// This is resolved on every access instead of being cached, so it always reads from the
    /// current App.Services.
    /// </summary>
    static AppDatabase Database => App.Services.GetRequiredService<AppDatabase>();

    /// <summary>Stores Anna and shows the list again.</summary>
    void Seed()
    {
        // This write skips the UI, so the open list only shows it after the tab is left and opened
        // again below.
        Database.SaveContactAsync(new PersonContact { Name = "Anna Berg", Relationship = "Sister", Phone = "(555) 123-4567", Email = "anna@example.com" }).Wait();
        app.Tap("Tab: Home");
        app.Tap("Tab: Contacts");
    }

    /// <summary>Types into the page's four entries: name, relationship, phone and email.</summary>
    void Fill(params string[] texts)
    {
        // Each line that starts with "[n] Entry(" gives the index n, kept in page order, so
        // texts[0] goes to the first entry. Entries past the texts given are left as they are.
        // More texts than entries would index past the list.
        var entries = Regex.Matches(app.Run("show"), @"^\[(\d+)\] Entry\(", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();
        for (var i = 0; i < texts.Length; i++)
            app.Run($"type {entries[i]} {texts[i]}");
    }

    [Fact]
    public void Add_AfterAMistake_SavesTheContactToTheList()
    {
        app.Tap("Button: Add a person to call");
        // The name and email are left blank, and the blank name is what makes the save fail.
        Fill("", "Sister", "5551234567", "");
        Assert.Contains("ALERT Missing information", app.Tap("Button: Save contact"));

        // Only the first entry is typed again. The other fields keep what was typed before the
        // failed save, so the form survives the alert.
        Fill("Anna Berg");
        app.Answer("OK");
        // The Saved alert's message spans two lines, a check-mark line and then the contact's
        // name.
        Assert.Contains("ALERT Saved | Saved ✅\nAnna Berg", app.Tap("Button: Save contact"));

        var list = app.Run("show");
        Assert.Contains("(ContactsPage)", list);
        Assert.Contains("Label: Anna Berg", list);
        // The phone was typed as ten bare digits and is listed in its masked form.
        Assert.Contains("Label: (555) 123-4567", list);
    }

    /// <summary>
    /// Each row leaves exactly one field bad. The trailing " |" makes the match cover the whole
    /// alert title, and the database must stay empty.
    /// </summary>
    [Theory]
    [InlineData("", "Sister", "5551234567", "", "Missing information")]
    [InlineData("Anna", "", "5551234567", "", "Missing information")]
    [InlineData("Anna", "Sister", "555123", "", "Invalid phone number")]
    [InlineData("Anna", "Sister", "5551234567", "anna@example", "Invalid email")]
    [InlineData("Anna", "Sister", "5551234567", "anna at example.com", "Invalid email")]
    public void Save_RefusesAMissingFieldABadPhoneOrABadEmail(string name, string relationship, string phone, string email, string alert)
    {
        app.Tap("Button: Add a person to call");
        Fill(name, relationship, phone, email);

        Assert.Contains($"ALERT {alert} |", app.Tap("Button: Save contact"));
        Assert.Empty(Database.GetContactsAsync().Result);
    }

    /// <summary>
    /// The rows trace the mask. An empty entry shows "(", three digits add ") " ready for the next
    /// group, and ten digits give the full form. With eleven digits a leading 1 is dropped. Typing
    /// "(555)" shows "(555" without the trailing ") ".
    /// </summary>
    [Theory]
    [InlineData("", "(")]
    [InlineData("5", "(5")]
    [InlineData("555", "(555) ")]
    [InlineData("(555)", "(555")]
    [InlineData("55512", "(555) 12")]
    [InlineData("5551234567", "(555) 123-4567")]
    [InlineData("1 555 123 4567", "(555) 123-4567")]
    public void UsPhone_IsMaskedAsTyped(string typed, string shown)
    {
        app.Tap("Button: Add a person to call");
        // The phone entry is found by its placeholder, which is the sample number.
        app.Type("Entry((555) 123-4567)", typed);

        // The trailing newline makes the match cover the whole shown value and not just a prefix
        // of it.
        Assert.Contains($"Entry((555) 123-4567): {shown}\n", app.Run("show"));
    }

    [Fact]
    public void ARegionWithoutAMask_FromTheProfile_TakesTheNumberAsTyped()
    {
        // The region is set in the profile before the form opens, so the form labels the phone
        // with that region and applies no mask.
        var profile = Database.GetProfileAsync().Result;
        profile.PhoneRegionCode = "GB";
        Database.SaveProfileAsync(profile).Wait();

        app.Tap("Button: Add a person to call");
        Assert.Contains("Label: Phone (GB)", app.Run("show"));
        // The surrounding spaces are trimmed on save, but the spaces inside the number are kept.
        Fill("Tom", "Uncle", " 020 7946 0958 ", "");
        app.Answer("OK");
        app.Tap("Button: Save contact");
        Assert.Equal("020 7946 0958", Database.GetContactsAsync().Result.Single().Phone);
    }

    [Fact]
    public void Call_DialsTheNumberWithItsCountryCode()
    {
        Seed();
        // The stored number is in the masked US form, and the dial output has +1 followed by
        // digits only.
        Assert.Contains("DIAL +15551234567", app.Tap("Button: 📞"));
    }

    [Fact]
    public void Email_OpensAnEmailToTheContact()
    {
        Seed();
        // The pencil opens the contact's form, which holds the email button.
        app.Tap("Button: ✏");
        Assert.Contains("EMAIL anna@example.com", app.Tap("Button: Send email"));
    }

    [Fact]
    public void Edit_SavesTheChangeOnTheSameContact()
    {
        Seed();
        app.Tap("Button: ✏");
        // The entry with an empty placeholder shows the stored name, so the form loaded the
        // existing contact.
        Assert.Contains("Entry(): Anna Berg", app.Run("show"));
        Fill("Anna Berg", "Older sister");
        app.Answer("OK");
        app.Tap("Button: Save contact");

        Assert.Contains("Label: Older sister", app.Run("show"));
        // Single also checks that the edit updated the record and did not add a second one.
        Assert.Equal("Older sister", Database.GetContactsAsync().Result.Single().Relationship);
    }

    [Fact]
    public void Delete_AsksFirstAndRemovesOnYes()
    {
        Seed();
        // Answering "no" still shows the confirmation but removes nothing.
        app.Answer("no");
        Assert.Contains("ALERT Delete | Remove Anna Berg from your contacts?", app.Tap("Button: 🗑"));
        Assert.Single(Database.GetContactsAsync().Result);

        app.Answer("yes");
        app.Tap("Button: 🗑");
        Assert.Contains("Label: No people to call yet.", app.Run("show"));
    }

    [Fact]
    public void Add_WhenTheListIsFull_IsRefused()
    {
        // The list is filled to its limit directly in the database, so the Add tap itself must
        // refuse and stay on the list page.
        for (var i = 0; i < PersonListLimits.MaxContacts; i++)
            Database.SaveContactAsync(new PersonContact { Name = $"P{i}" }).Wait();

        Assert.Contains($"ALERT Limit Reached | You can save up to {PersonListLimits.MaxContacts} contacts only.", app.Tap("Button: Add a person to call"));
        Assert.Contains("(ContactsPage)", app.Run("show"));
    }
}

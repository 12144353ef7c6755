/*
 * Drives the Files tab: importing a picked file through a chain of prompts, then renaming, opening
 * and deleting it, plus the document view and its preview. Each test gets a new temporary folder
 * that stands for the device's files, and a new app. Made writes files into that folder, plain
 * text for most names and a minimal Word package for .docx. Import queues four replies in prompt
 * order (title, category, person, picked path) and then taps Add. Stored reads back the only
 * document in the database, and checks go through both the dump and DocumentStorageService.
 */
using System.IO.Compression;
using HeadlessHost;
using LeftForYou.Data;
using LeftForYou.Models;
using LeftForYou.Services;
using LeftForYou.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace LeftForYou.Tests;

/// <summary>The Files list, importing a file, and the document view, from a new user's start.</summary>
public sealed class FilesTests : IDisposable
{
    /// <summary>
    /// Field initializers run in order, so this folder exists before the app starts. Picked paths
    /// point here, outside the app's own storage.
    /// </summary>
    readonly string picks = Directory.CreateTempSubdirectory("lfy-picks").FullName;
    readonly HeadlessApp app = TestApp.StartAtHome();

    public FilesTests() => app.Tap("Tab: Files");

    public void Dispose() => app.Dispose();

    static AppDatabase Database => App.Services.GetRequiredService<AppDatabase>();

    static DocumentStorageService Storage => App.Services.GetRequiredService<DocumentStorageService>();

    /// <summary>A file of the given name on the "device", for the file pick.</summary>
    string Made(string name, string text = "%PDF-1.4\n%%EOF\n")
    {
        var path = Path.Combine(picks, name);
        // Any name that doesn't end in .docx is written as plain text, whatever its extension.
        if (!name.EndsWith(".docx"))
        {
            File.WriteAllText(path, text);
            return path;
        }
        // A .docx is a ZIP archive with three parts: the content types, the package relationships
        // that point at the main document, and the document itself. Each line of text, split on
        // "\n", becomes one paragraph holding one run. The text goes into the XML as it is, so it
        // must not contain markup characters.
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        void Part(string part, string xml)
        {
            // Disposing the writer closes the entry before the next one is created, because a
            // ZipArchive in Create mode allows only one open entry at a time.
            using var writer = new StreamWriter(zip.CreateEntry(part).Open());
            writer.Write(xml);
        }
        Part("[Content_Types].xml", """<Types xmlns="http://schemas.openxmlformats.org/package/2006/content-types"><Default Extension="rels" ContentType="application/vnd.openxmlformats-package.relationships+xml"/><Override PartName="/word/document.xml" ContentType="application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml"/></Types>""");
        Part("_rels/.rels", """<Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships"><Relationship Id="r1" Type="http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument" Target="word/document.xml"/></Relationships>""");
        Part("word/document.xml", $"""<w:document xmlns:w="http://schemas.openxmlformats.org/wordprocessingml/2006/main"><w:body>{string.Concat(text.Split('\n').Select(p => $"<w:p><w:r><w:t>{p}</w:t></w:r></w:p>"))}</w:body></w:document>""");
        return path;
    }

    /// <summary>Adds a file through the list's Add: title, category, person, then the pick.</summary>
    string Import(string title, string pick)
    {
        // The replies are used in prompt order. The category and person shown here are the ones
        // the first test checks.
        app.Answer(title, "Legal", "Dad", pick);
        return app.Tap("Button: Add a file");
    }

    /// <summary>
    /// Single throws unless exactly one document is stored.
    /// </summary>
    GuideDocument Stored() => Database.GetDocumentsAsync().Result.Single();

    [Fact]
    public void Import_APickedPdf_IsCopiedAndListed()
    {
        var output = Import("Will", Made("will.pdf"));

        Assert.Contains("PICK FILE", output);
        var document = Stored();
        // FileType comes out as "PDF" for a .pdf pick.
        Assert.Equal(("Will", "PDF", "Legal", "Dad"), (document.Title, document.FileType, document.Category, document.PersonName));
        // The stored path lies inside DocumentsFolder under its own file name, and the next check
        // shows the content came along.
        Assert.Equal(Path.Combine(Storage.DocumentsFolder, Path.GetFileName(document.StoragePath)), document.StoragePath);
        Assert.Equal("%PDF-1.4\n%%EOF\n", File.ReadAllText(document.StoragePath));
        var list = app.Run("show");
        Assert.Contains("Tap: Will", list);
        Assert.Contains("Label: PDF", list);
    }

    [Theory]
    [InlineData("photo.png")]
    [InlineData("cancel")]
    public void Import_AWrongFileOrACancelledPick_GivesTheValidationAlert(string pick)
    {
        // The reply "cancel" stands for a cancelled pick. The .png is really written, so it is
        // refused for its kind and not for being absent.
        app.Answer("Photo", "", "", pick == "cancel" ? pick : Made(pick));

        Assert.Contains("ALERT Validation | Choose a valid PDF or SQLite file to import.", app.Tap("Button: Add a file"));
        Assert.Empty(Database.GetDocumentsAsync().Result);
        // The documents folder may not exist yet. The check passes if it is absent or empty.
        Assert.False(Directory.Exists(Storage.DocumentsFolder) && Directory.EnumerateFiles(Storage.DocumentsFolder).Any());
    }

    [Fact]
    public void Rename_KeepsTheNewTitle()
    {
        Import("Will", Made("will.pdf"));
        app.Answer("My will");
        // The pencil prompts for a new title, and the queued reply becomes that title.
        Assert.Contains("ALERT Rename | New title", app.Tap("Button: ✏"));

        Assert.Contains("Tap: My will", app.Run("show"));
        Assert.Equal("My will", Stored().Title);
    }

    [Fact]
    public void Open_LaunchesTheStoredFile()
    {
        Import("Will", Made("will.pdf"));
        Assert.Contains($"LAUNCH {Stored().StoragePath}", app.Tap("Button: 📂"));
    }

    [Fact]
    public void Delete_AsksFirstAndRemovesTheFileOnYes()
    {
        Import("Will", Made("will.pdf"));
        var path = Stored().StoragePath;
        app.Answer("no");
        Assert.Contains("ALERT Delete | Remove Will?", app.Tap("Button: 🗑"));
        Assert.True(File.Exists(path));

        app.Answer("yes");
        app.Tap("Button: 🗑");
        Assert.Contains("Label: No files yet.", app.Run("show"));
        Assert.False(File.Exists(path));
    }

    [Fact]
    public void View_ShowsTheDocumentSavesNotesOpensItAndGoesBack()
    {
        // A .txt import opens in the view as "Custom paper" and shows its text as a label.
        Import("Bank", Made("bank.txt", "The bank is on Main Street."));
        app.Tap("Tap: Bank");
        var view = app.Run("show");
        Assert.Contains("== Bank (DocumentViewPage)", view);
        Assert.Contains("Label: Custom paper", view);
        Assert.Contains("Label: The bank is on Main Street.", view);

        // "Editor" is the notes box.
        app.Type("Editor", "Ask for Mrs. Lee");
        app.Answer("OK");
        Assert.Contains("ALERT Saved | Your notes were saved.", app.Tap("Button: Save notes"));
        Assert.Equal("Ask for Mrs. Lee", Stored().Notes);
        Assert.Contains($"LAUNCH {Stored().StoragePath}", app.Tap("Button: Open in another app"));

        app.Tap("Button: Back to Files");
        Assert.Contains("(DocumentsPage)", app.Run("show"));
    }

    [Fact]
    public void View_Remove_AsksFirstThenDeletesAndReturnsToTheList()
    {
        Import("Will", Made("will.pdf"));
        var path = Stored().StoragePath;
        app.Tap("Tap: Will");
        // The flag is set on the UI thread, so removing the file first asks for the access code.
        // Cancelling that prompt leaves the file in place.
        app.Ui.Invoke(() => App.Services.GetRequiredService<SessionService>().EditingLocked = true);
        app.Answer("cancel");
        Assert.Contains("ALERT Unlock | Enter your access code", app.Tap("Button: Remove file"));
        Assert.True(File.Exists(path));

        // The code is accepted, and then the delete confirmation is answered "no".
        app.Answer("1234", "no");
        Assert.Contains("ALERT Remove document | Delete \"Will\"? This cannot be undone.", app.Tap("Button: Remove file"));
        Assert.True(File.Exists(path));

        app.Answer("yes");
        app.Tap("Button: Remove file");
        Assert.Contains("(DocumentsPage)", app.Run("show"));
        Assert.Empty(Database.GetDocumentsAsync().Result);
        Assert.False(File.Exists(path));
    }

    [Theory]
    [InlineData("will.pdf", "PDF", "", true)]
    [InlineData("bank.txt", "Text", "Main Street\nMrs. Lee", false)]
    [InlineData("policy.docx", "Word", "Main Street\nMrs. Lee", false)]
    public void Preview_APdfShowsItsFile_TextAndWordShowTheirText(string name, string kind, string text, bool showPdf)
    {
        // The .pdf gets PDF-like content, and the other names get the same two lines of text.
        Import("Doc", Made(name, name.EndsWith(".pdf") ? "%PDF-1.4\n%%EOF\n" : "Main Street\nMrs. Lee"));
        var document = Stored();

        var preview = Storage.PrepareAsync(document).Result;
        // The preview joins lines with Environment.NewLine, so '\n' in the expected text is
        // converted first. None of the three present files prefers an external viewer.
        Assert.Equal((kind, text.Replace("\n", Environment.NewLine), false), (preview.Kind, preview.Text, preview.PreferExternalViewer));

        // The view model is fed the document's id directly, and "show" runs before its properties
        // are read.
        var viewModel = App.Services.GetRequiredService<DocumentViewViewModel>();
        viewModel.ItemId = document.Id;
        app.Run("show");
        Assert.Equal(showPdf, viewModel.ShowPdf);
        // Only the PDF sets ShowPdf and a PdfSource whose Url is the absolute file URI of the
        // stored path. Body equals the preview text for every kind.
        Assert.Equal(showPdf ? new Uri(document.StoragePath).AbsoluteUri : null, viewModel.PdfSource?.Url);
        Assert.Equal(preview.Text, viewModel.Body);
    }

    [Fact]
    public void Preview_OfAFileThatIsGone_SaysSoAndPrefersAnotherViewer()
    {
        // The path was never written, so the preview reports "Missing" and prefers another viewer.
        var preview = Storage.PrepareAsync(new GuideDocument { StoragePath = Path.Combine(picks, "gone.pdf") }).Result;
        Assert.Equal(("Missing", true), (preview.Kind, preview.PreferExternalViewer));
    }

    [Fact]
    public void Add_WhenTheListIsFull_IsRefused()
    {
        for (var i = 0; i < PersonListLimits.MaxDocuments; i++)
            Database.SaveDocumentAsync(new GuideDocument { Title = $"D{i}" }).Wait();

        // Three replies are queued, but the refusal comes before any file pick, so "PICK FILE"
        // never appears in the output.
        app.Answer("One more", "", "");
        var output = app.Tap("Button: Add a file");
        Assert.Contains($"ALERT Limit Reached | You can save up to {PersonListLimits.MaxDocuments} documents only.", output);
        Assert.DoesNotContain("PICK FILE", output);
    }
}

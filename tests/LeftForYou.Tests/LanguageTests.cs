/*
 * Changes the language in Settings, then restarts on the same data folder to check that the choice
 * is kept. The right-to-left flag appears as ", RTL" after the page name in the dump, and the gate
 * already shows it before unlock.
 */
namespace LeftForYou.Tests;

/// <summary>The language picker in Settings, its persistence across starts and the right-to-left rule.</summary>
public class LanguageTests
{
    [Fact]
    public void PickingALanguageRereadsTheTextsAndHoldsAfterARestart()
    {
        var data = Directory.CreateTempSubdirectory("lfy-test-").FullName;
        using (var app = TestApp.StartAtHome(dataDir: data))
        {
            app.Tap("Tab: Settings");
            // The Home texts change straight after the pick, with no restart.
            app.Pick("Picker(Choose a language)", "Español");
            var home = app.Run("show");
            Assert.Contains("== Inicio (HomePage)", home);
            Assert.Contains("Button: Ver todos los pasos", home);
            Assert.Contains("Tap: Ajustes", home);
            Assert.Contains("Tab: Cuentas", home);
        }

        using (var app = TestApp.Start(data))
        {
            app.Type("Entry(Code)", "1234");
            app.Tap("Button: Unlock");
            Assert.Contains("Label: Siguiente paso", app.Run("show"));
            app.Tap("Tab: Ajustes");
            Assert.Contains("Picker(Elige un idioma)", app.Run("show"));
        }
    }

    [Theory]
    [InlineData("العربية", "الإعدادات")]
    [InlineData("עברית", "הגדרות")]
    public void ArabicAndHebrewTurnTheWindowRightToLeftAlsoAfterARestart(string language, string settings)
    {
        var data = Directory.CreateTempSubdirectory("lfy-test-").FullName;
        using (var app = TestApp.StartAtHome(dataDir: data))
        {
            app.Tap("Tab: Settings");
            app.Pick("Picker(Choose a language)", language);
            Assert.Contains("(HomePage, RTL)", app.Run("show"));
        }

        using (var app = TestApp.Start(data))
        {
            // The right-to-left layout is applied before unlock, already at the gate.
            Assert.Contains("(GatePage, RTL)", app.Run("show"));
            app.Type("Entry(Code)", "1234");
            app.Tap("Button: Unlock");
            Assert.Contains("(HomePage, RTL)", app.Run("show"));
            app.Tap("Tab: " + settings);
            // The picker is found by its prefix alone, because its label is now in the other
            // language.
            app.Pick("Picker(", "English");
            // Line endings are normalised so that "\n" right after the page name proves the RTL
            // mark is gone.
            Assert.Contains("== Home (HomePage)\n", app.Run("show").ReplaceLineEndings("\n"));
        }
    }
}

/*
 * Checks that form submissions reach the settings file. Values sent as text or as JSON booleans
 * are read back by a new SettingsManager. The result count is clamped, or left as it was for
 * non-numeric text, with an error shown in the form.
 */
using Olive.Helpers;
using Xunit;

namespace Olive.Tests;

[Collection(nameof(KlipyServer))]
public sealed class SettingsTests
{
    private readonly Palette _palette = new();

    [Fact]
    public void SubmittedSettingsAreSavedAndReadBack()
    {
        _palette.Submit("""
            {"Olive.KlipyApiKey": "my-key", "Olive.ResultCount": "75", "Olive.CloseAfterCopy": "false", "Olive.PasteAfterCopy": true}
            """);

        // The new manager reads the same folder because the palette set XDG_DATA_HOME for the
        // whole process.
        var settings = new SettingsManager();
        Assert.Equal("my-key", settings.KlipyApiKey);
        Assert.Equal(75, settings.ResultCount);
        Assert.False(settings.CloseAfterCopy);
        Assert.True(settings.PasteAfterCopy);
    }

    [Fact]
    public void AResultCountOutOfRangeIsClampedAndTextThatIsNotANumberKeepsTheOldValue()
    {
        var path = new SettingsManager().SettingsPath;

        _palette.Submit("""{"Olive.ResultCount": 250}""");
        Assert.Contains("\"Olive.ResultCount\": 100", File.ReadAllText(path));

        _palette.Submit("""{"Olive.ResultCount": "many"}""");
        Assert.Contains("\"Olive.ResultCount\": 100", File.ReadAllText(path));
        Assert.Contains("\"errorMessage\":\"Enter a number between 30 and 100.\"", _palette.Form.TemplateJson);
    }
}

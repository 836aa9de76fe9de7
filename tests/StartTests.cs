/*
 * Checks what the palette finds after loading Olive: the provider's id and name, one top-level
 * command that is the GIF picker page with its initial empty content, and a settings form holding
 * all four settings under ids prefixed with Olive.
 */
using Xunit;

namespace Olive.Tests;

[Collection(nameof(KlipyServer))]
public sealed class StartTests
{
    [Fact]
    public void ThePaletteListsTheGifPickerPageAndItsSettingsForm()
    {
        var palette = new Palette();

        Assert.Equal("Olive", palette.Provider.Id);
        Assert.Equal("Olive", palette.Provider.DisplayName);
        Assert.Same(palette.Page, Assert.Single(palette.Provider.TopLevelCommands()).Command);
        Assert.Equal("Olive GIF Picker", palette.Page.Name);
        Assert.Equal("Search for GIFs", palette.Page.EmptyContent!.Title);
        foreach (var setting in new[] { "KlipyApiKey", "ResultCount", "CloseAfterCopy", "PasteAfterCopy" })
        {
            Assert.Contains($"\"id\":\"Olive.{setting}\"", palette.Form.TemplateJson);
        }
    }
}

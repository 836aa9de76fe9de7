using Xunit;

namespace Olive.Tests;

[Collection(nameof(KlipyServer))]
public sealed class SearchTests
{
    private readonly Palette _palette = new();

    [Fact]
    public async Task TypingAWordShowsTheMatchingGifsAndTheirCount()
    {
        _palette.Submit(KlipyServer.KeySettings);

        await _palette.TypeAsync("cat");

        Assert.Equal(8, _palette.Titles.Length);
        Assert.All(_palette.Titles, title => Assert.Contains("Cat", title));
        Assert.Equal("Olive - 8 GIFs loaded", _palette.Page.Title);
    }

    [Fact]
    public async Task AResultCountAboveOnePageIsFetchedPageByPageUpToTheCount()
    {
        _palette.Submit(KlipyServer.KeySettings);
        _palette.Submit("""{"Olive.ResultCount": 60}""");

        // All 64 GIFs of the stand-in match.
        await _palette.TypeAsync("gif");

        // The test counts distinct titles, so pages that overlapped would show up as fewer than
        // 60.
        Assert.Equal(60, _palette.Titles.Distinct().Count());
        Assert.Equal("Olive - 60 GIFs loaded", _palette.Page.Title);
    }

    [Fact]
    public async Task EachEmptyStateShowsItsOwnContent()
    {
        await _palette.TypeAsync("cat");
        Assert.Equal("Klipy API key missing", _palette.Page.EmptyContent!.Title);

        _palette.Submit(KlipyServer.KeySettings);
        await _palette.TypeAsync("zebra");
        Assert.Equal("No GIFs found", _palette.Page.EmptyContent!.Title);

        await _palette.TypeAsync("dog");
        // Clearing the search empties the list and takes the count off the title.
        await _palette.TypeAsync("");
        Assert.Empty(_palette.Titles);
        Assert.Equal("Olive", _palette.Page.Title);

        // The server rejects this key, so the next search fails and its 401 shows in the error
        // content's subtitle.
        _palette.Submit("""{"Olive.KlipyApiKey": "wrong-key"}""");
        await _palette.TypeAsync("dog");
        Assert.Equal("Could not search Klipy", _palette.Page.EmptyContent!.Title);
        Assert.Contains("401", _palette.Page.EmptyContent.Subtitle);
    }
}

using System.Text;
using Microsoft.CommandPalette.Extensions;
using Olive.Commands;
using Olive.Helpers;
using Olive.Klipy;
using Olive.Services;
using Xunit;

namespace Olive.Tests;

[Collection(nameof(KlipyServer))]
public sealed class CopyTests
{
    private const string Copied = "GIF copied - paste with Ctrl + V";

    private readonly Palette _palette = new();

    [Fact]
    public async Task CopyingAGifPutsItsLargestRenditionOnTheClipboardAsAFile()
    {
        _palette.Submit(KlipyServer.KeySettings);
        await _palette.TypeAsync("cat");

        Assert.Equal(CommandResultKind.Dismiss, _palette.Invoke(0).Kind);
        await Palette.WaitUntil(() => _palette.Statuses.Contains(Copied));

        // Format 15 is the Win32 file-drop format. Skipping its 20-byte header leaves the UTF-16
        // path list, and trimming the trailing nulls gives the one copied file.
        var drop = NativeMethods.Clipboard[15];
        var file = Encoding.Unicode.GetString(drop, 20, drop.Length - 20).TrimEnd('\0');
        var thumbnail = _palette.Page.GetItems()[0].Icon!.Light.Icon;
        using var http = new HttpClient();
        Assert.Equal(await http.GetByteArrayAsync(thumbnail.Replace("/sm.gif", "/hd.gif")), File.ReadAllBytes(file));
    }

    [Fact]
    public async Task PasteAfterCopyBringsBackTheEarlierWindowAndSendsCtrlV()
    {
        _palette.Submit(KlipyServer.KeySettings);
        _palette.Submit("""{"Olive.CloseAfterCopy": "false", "Olive.PasteAfterCopy": "true"}""");
        await _palette.TypeAsync("cat");
        NativeMethods.KeysSent.Clear();
        // 42 stands for the window that was in front when the copy began; asserting it again later
        // shows that the paste step brought that window back.
        NativeMethods.ForegroundWindow = 42;

        Assert.Equal(CommandResultKind.KeepOpen, _palette.Invoke(0).Kind);
        // The palette, kept open, is in front while the GIF downloads.
        NativeMethods.ForegroundWindow = 7;
        await Palette.WaitUntil(() => NativeMethods.KeysSent.Count == 4);

        Assert.Equal(42, NativeMethods.ForegroundWindow);
        // The expected sequence is control down, V down, V up, control up, each given as a key
        // code and a key-up flag. With pasting on, the copied message is not shown.
        Assert.Equal([(0x11, false), (0x56, false), (0x56, true), (0x11, true)], NativeMethods.KeysSent);
        Assert.DoesNotContain(Copied, _palette.Statuses);
    }

    [Fact]
    public async Task ASecondCopyWhileOneRunsIsRefused()
    {
        _palette.Submit(KlipyServer.KeySettings);
        await _palette.TypeAsync("cat");

        _palette.Invoke(0);
        _palette.Invoke(1);

        await Palette.WaitUntil(() => _palette.Statuses.Contains(Copied));
        Assert.Contains("A GIF is already being copied.", _palette.Statuses);
    }

    [Fact]
    public async Task AFailedDownloadShowsAnError()
    {
        var missing = new Uri($"{Environment.GetEnvironmentVariable("KLIPY_BASE_URL")}/media/999/hd.gif");

        // The command is built outside the page, with a URL the server cannot serve, yet its error
        // is expected among this palette's statuses.
        new CopyGifCommand(new KlipyGif("999", "Missing", missing, missing), new SettingsManager()).Invoke();

        await Palette.WaitUntil(() => _palette.Statuses.Contains("Could not copy this GIF."));
    }
}

/*
 * Copies a Klipy GIF to the clipboard when invoked and, if configured, pastes it into the window
 * that was in front. Invoke starts the copy without awaiting it and returns at once, so results
 * reach the user only through toast messages. One static gate, shared by all instances, lets only
 * one copy run at a time, and every step shares one 30-second timeout.
 */
using Microsoft.CommandPalette.Extensions;
using Microsoft.CommandPalette.Extensions.Toolkit;
using Olive.Helpers;
using Olive.Klipy;
using Olive.Services;
using CommandPalette = Microsoft.CommandPalette.Extensions.Toolkit;

namespace Olive.Commands;

internal sealed class CopyGifCommand : InvokableCommand
{
    /// <summary>
    /// Count of one, acquired with a zero wait, so overlapping invocations are rejected rather than
    /// queued.
    /// </summary>
    private static readonly SemaphoreSlim CopyPasteGate = new(1, 1);

    private readonly KlipyGif _gif;
    private readonly SettingsManager _settingsManager;

    public CopyGifCommand(KlipyGif gif, SettingsManager settingsManager)
    {
        _gif = gif;
        _settingsManager = settingsManager;
        Name = "Copy GIF";
        Icon = new IconInfo("\uE8C8");
    }

    public override ICommandResult Invoke()
    {
        // Both settings are read here, before the result is returned, so the copy uses the same
        // values that chose Dismiss or KeepOpen.
        var closeAfterCopy = _settingsManager.CloseAfterCopy;
        var pasteAfterCopy = _settingsManager.PasteAfterCopy;

        _ = CopyAsync(closeAfterCopy, pasteAfterCopy);

        return closeAfterCopy
            ? CommandPalette.CommandResult.Dismiss()
            : CommandPalette.CommandResult.KeepOpen();
    }

    private async Task CopyAsync(bool closeAfterCopy, bool pasteAfterCopy)
    {
        using var cancellation = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        if (!await CopyPasteGate.WaitAsync(0, cancellation.Token).ConfigureAwait(false))
        {
            ShowStatus("A GIF is already being copied.", MessageState.Warning, 2000);
            return;
        }

        try
        {
            // Started before the download and awaited after it, so the foreground window is
            // captured while the bytes are still arriving.
            var targetWindowTask = CapturePasteTargetAsync(
                closeAfterCopy,
                pasteAfterCopy,
                cancellation.Token);

            ShowStatus("Downloading GIF...", MessageState.Info, 800);

            var bytes = await KlipyClient
                .DownloadGifBytesAsync(_gif.GifUrl, cancellation.Token)
                .ConfigureAwait(false);
            // Yields 0 when no paste is requested; the handle is used only in the paste branch.
            var targetWindow = await targetWindowTask.ConfigureAwait(false);

            await ClipboardService
                .CopyGifBytesAsync(bytes, cancellation.Token)
                .ConfigureAwait(false);

            if (pasteAfterCopy)
            {
                await PasteShortcutService
                    .SendPasteAfterRestoringFocusAsync(targetWindow, cancellation.Token)
                    .ConfigureAwait(false);
            }
            else
            {
                ShowStatus("GIF copied - paste with Ctrl + V", MessageState.Success, 3500);
            }
        }
        catch (OperationCanceledException)
        {
            // Covers the 30-second timeout, because the shared token cancels the delay, the
            // download, the clipboard step and the paste step alike.
            ShowStatus("Copy cancelled or timed out.", MessageState.Warning, 2500);
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or InvalidOperationException or UnauthorizedAccessException)
        {
            ShowStatus("Could not copy this GIF.", MessageState.Error, 3500);
        }
        finally
        {
            // Runs only on the path that acquired the gate, because the early return above comes
            // before this try.
            CopyPasteGate.Release();
        }
    }

    private static async Task<nint> CapturePasteTargetAsync(
        bool closeAfterCopy,
        bool pasteAfterCopy,
        CancellationToken cancellationToken)
    {
        if (!pasteAfterCopy)
        {
            return 0;
        }

        // When the palette is being dismissed, this waits 150 ms so the foreground handle is read
        // after the dismissal has had time to take effect.
        if (closeAfterCopy)
        {
            await Task.Delay(150, cancellationToken).ConfigureAwait(false);
        }

        return PasteShortcutService.GetForegroundWindowHandle();
    }

    private static void ShowStatus(string message, MessageState state, int duration)
    {
        var status = new ToastStatusMessage(new StatusMessage
        {
            Message = message,
            State = state,
        });
        status.Duration = duration;
        status.Show();
    }
}

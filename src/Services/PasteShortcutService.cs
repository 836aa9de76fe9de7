namespace Olive.Services;

/// <summary>
/// Sends Ctrl+V to the window the user was in before Olive, as if they pressed it there.
/// </summary>
internal sealed class PasteShortcutService
{
    private const byte VkControl = 0x11;
    private const byte VkV = 0x56;
    private const uint KeyEventKeyUp = 0x0002;

    public static nint GetForegroundWindowHandle() => NativeMethods.GetForegroundWindow();

    public static async Task SendPasteAfterRestoringFocusAsync(nint window, CancellationToken cancellationToken)
    {
        NativeMethods.SetForegroundWindow(window);
        // Gives the window time to take keyboard focus before the keys arrive.
        await Task.Delay(100, cancellationToken).ConfigureAwait(false);

        NativeMethods.keybd_event(VkControl, 0, 0, 0);
        NativeMethods.keybd_event(VkV, 0, 0, 0);
        NativeMethods.keybd_event(VkV, 0, KeyEventKeyUp, 0);
        NativeMethods.keybd_event(VkControl, 0, KeyEventKeyUp, 0);
    }
}

using System.Runtime.InteropServices;
using System.Text;

namespace Olive.Services;

/// <summary>
/// Puts a GIF on the clipboard as a file, not as an image, so that pasting into a chat app sends
/// the animated GIF rather than its first frame.
/// </summary>
internal sealed class ClipboardService
{
    private const uint CfHdrop = 15;
    private const uint GmemMoveableZeroInit = 0x0042;
    // DROPFILES: pFiles, pt.x, pt.y, fNC, fWide, each 4 bytes, then the file list.
    private const int DropFilesSize = 20;

    private static readonly string GifDirectory = Path.Combine(Path.GetTempPath(), "Olive");

    public static async Task CopyGifBytesAsync(byte[] bytes, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(GifDirectory);
        var path = Path.Combine(GifDirectory, $"{Guid.NewGuid():N}.gif");
        await File.WriteAllBytesAsync(path, bytes, cancellationToken).ConfigureAwait(false);

        // Another program may hold the clipboard for a moment, so opening it is retried briefly.
        for (var attempt = 1; !NativeMethods.OpenClipboard(0); attempt++)
        {
            if (attempt == 10)
            {
                throw new IOException("The clipboard is busy.");
            }

            await Task.Delay(50, cancellationToken).ConfigureAwait(false);
        }

        try
        {
            NativeMethods.EmptyClipboard();
            var dropFiles = DropFiles(path);
            var handle = NativeMethods.GlobalAlloc(GmemMoveableZeroInit, (nuint)dropFiles.Length);
            Marshal.Copy(dropFiles, 0, NativeMethods.GlobalLock(handle), dropFiles.Length);
            NativeMethods.GlobalUnlock(handle);

            // Once set, the clipboard owns the memory.
            if (NativeMethods.SetClipboardData(CfHdrop, handle) == 0)
            {
                throw new InvalidOperationException("The clipboard did not take the GIF.");
            }
        }
        finally
        {
            NativeMethods.CloseClipboard();
        }
    }

    /// <summary>
    /// A DROPFILES header followed by the UTF-16 path and the double null that ends the list.
    /// </summary>
    private static byte[] DropFiles(string path)
    {
        var files = Encoding.Unicode.GetBytes(path + "\0\0");
        var dropFiles = new byte[DropFilesSize + files.Length];
        BitConverter.TryWriteBytes(dropFiles.AsSpan(0), DropFilesSize);
        BitConverter.TryWriteBytes(dropFiles.AsSpan(16), 1);
        files.CopyTo(dropFiles, DropFilesSize);
        return dropFiles;
    }
}

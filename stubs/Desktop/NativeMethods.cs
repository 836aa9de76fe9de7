// Stand-in for the Windows desktop (user32 and kernel32), compiled in place of
// src/Services/NativeMethods.cs on a build that is not on Windows, with the same signatures. It keeps
// what it is given (the clipboard's data per format, the foreground window, the keys sent) and
// prints one line for each.
using System.Runtime.InteropServices;
using System.Text;

namespace Olive.Services;

internal static class NativeMethods
{
    private static readonly Dictionary<nint, int> AllocationSizes = [];

    public static Dictionary<uint, byte[]> Clipboard { get; } = [];

    public static nint ForegroundWindow { get; set; }

    public static List<(byte Key, bool Up)> KeysSent { get; } = [];

    public static bool OpenClipboard(nint hWndNewOwner) => true;

    public static bool EmptyClipboard()
    {
        Clipboard.Clear();
        return true;
    }

    public static bool CloseClipboard() => true;

    public static nint SetClipboardData(uint uFormat, nint hMem)
    {
        AllocationSizes.Remove(hMem, out var size);
        var data = new byte[size];
        Marshal.Copy(hMem, data, 0, size);
        Marshal.FreeHGlobal(hMem);
        Clipboard[uFormat] = data;
        // Format 15 is a file drop: the file list starts at the offset in its first four bytes.
        var files = Encoding.Unicode.GetString(data, BitConverter.ToInt32(data), size - BitConverter.ToInt32(data));
        Console.WriteLine($"[desktop] clipboard format {uFormat}: {files.TrimEnd('\0')}");
        return hMem;
    }

    public static nint GlobalAlloc(uint uFlags, nuint dwBytes)
    {
        var hMem = Marshal.AllocHGlobal((nint)dwBytes);
        AllocationSizes[hMem] = (int)dwBytes;
        return hMem;
    }

    public static nint GlobalLock(nint hMem) => hMem;

    public static bool GlobalUnlock(nint hMem) => true;

    public static nint GetForegroundWindow() => ForegroundWindow;

    public static bool SetForegroundWindow(nint hWnd)
    {
        ForegroundWindow = hWnd;
        Console.WriteLine($"[desktop] window {hWnd} brought to the foreground");
        return true;
    }

    public static void keybd_event(byte bVk, byte bScan, uint dwFlags, nuint dwExtraInfo)
    {
        var up = (dwFlags & 0x0002) != 0;
        KeysSent.Add((bVk, up));
        Console.WriteLine($"[desktop] key 0x{bVk:X2} {(up ? "up" : "down")}");
    }
}

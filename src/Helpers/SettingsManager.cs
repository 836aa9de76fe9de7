/*
 * Defines Olive's four settings, stores them in settings.json in Olive's settings directory, and
 * exposes them as properties. Every getter reloads the file before it reads, so values written to
 * disk are picked up. Any change raised through the settings collection is saved straight back to
 * the file. Keys carry the namespace as a prefix, for example Olive.ResultCount.
 */
using System.Text.Json.Nodes;
using Microsoft.CommandPalette.Extensions.Toolkit;
using Windows.Foundation;

namespace Olive.Helpers;

internal sealed class SettingsManager : JsonSettingsManager
{
    private const string Namespace = "Olive";
    private const int MinResultCount = 30;
    private const int MaxResultCount = 100;

    private readonly TextSetting _klipyApiKey;
    private readonly IntegerSetting _resultCount;
    private readonly ToggleSetting _closeAfterCopy;
    private readonly ToggleSetting _pasteAfterCopy;

    public SettingsManager()
    {
        _klipyApiKey = new TextSetting(
            Namespaced(nameof(KlipyApiKey)),
            "Klipy API key",
            "Private key used to call the Klipy API. It stays stored locally in Olive settings.",
            string.Empty)
        {
            Placeholder = "Required",
        };
        _klipyApiKey.IsRequired = true;
        _klipyApiKey.ErrorMessage = "Klipy API key is required.";

        _resultCount = new IntegerSetting(
            Namespaced(nameof(ResultCount)),
            "Result count",
            "Number of GIF results to load for each search.",
            defaultValue: 50,
            MinResultCount,
            MaxResultCount)
        {
            Placeholder = $"Min {MinResultCount}, max {MaxResultCount}",
            IsRequired = true,
            ErrorMessage = $"Enter a number between {MinResultCount} and {MaxResultCount}.",
        };

        _closeAfterCopy = new ToggleSetting(
            Namespaced(nameof(CloseAfterCopy)),
            "Close after copy",
            "Automatically close Olive after copying a GIF.",
            defaultValue: true);

        _pasteAfterCopy = new ToggleSetting(
            Namespaced(nameof(PasteAfterCopy)),
            "Paste after copy",
            "After copying a GIF, send Ctrl+V.",
            defaultValue: false);

        // Must be set before LoadSettings below, and the settings must be added before loading so
        // the stored values land in them.
        FilePath = SettingsJsonPath();

        Settings.Add(_klipyApiKey);
        Settings.Add(_resultCount);
        Settings.Add(_closeAfterCopy);
        Settings.Add(_pasteAfterCopy);

        LoadSettings();
        Settings.SettingsChanged += SettingsChanged;
    }

    public string SettingsPath => FilePath;

    public string KlipyApiKey
    {
        get
        {
            LoadSettings();
            // A null value is reported as empty, so callers such as HasKlipyApiKey only need to
            // test for blank text.
            return _klipyApiKey.Value ?? string.Empty;
        }
    }

    /// <summary>
    /// A key made only of whitespace counts as missing, and each check reloads the settings file
    /// through KlipyApiKey.
    /// </summary>
    public bool HasKlipyApiKey => !string.IsNullOrWhiteSpace(KlipyApiKey);

    public int ResultCount
    {
        get
        {
            LoadSettings();
            // Clamped again on read, so a stored value outside the range, such as 500, is returned
            // as 100.
            return Math.Clamp(_resultCount.Value, MinResultCount, MaxResultCount);
        }
    }

    public bool CloseAfterCopy
    {
        get
        {
            LoadSettings();
            return _closeAfterCopy.Value;
        }
    }

    public bool PasteAfterCopy
    {
        get
        {
            LoadSettings();
            return _pasteAfterCopy.Value;
        }
    }

    private static string SettingsJsonPath()
    {
        var directory = Utilities.BaseSettingsPath(Namespace);
        // Creates the directory if it is absent so that later saves to settings.json have a place
        // to write. If the directory already exists, this does nothing.
        Directory.CreateDirectory(directory);
        return System.IO.Path.Combine(directory, "settings.json");
    }

    private static string Namespaced(string propertyName) => $"{Namespace}.{propertyName}";

    private void SettingsChanged(object _, Settings __)
    {
        SaveSettings();
    }
}

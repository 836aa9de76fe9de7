// Stand-in for the Command Palette SDK's settings helpers (NuGet Microsoft.CommandPalette.Extensions),
// which is not served here: settings shown as an Adaptive Card form, applied from what the form
// submits, and kept in a JSON file.
using System.Text.Json;
using System.Text.Json.Nodes;
using Windows.Foundation;

namespace Microsoft.CommandPalette.Extensions.Toolkit;

public interface ISettingsForm
{
    Dictionary<string, object> ToDictionary();

    void Update(JsonObject payload);

    string ToState();
}

public abstract class Setting<T>(string key, string label, string description, T defaultValue) : ISettingsForm
{
    public string Key { get; } = key;

    public string Label { get; } = label;

    public string Description { get; } = description;

    public T? Value { get; set; } = defaultValue;

    public bool IsRequired { get; set; }

    public string ErrorMessage { get; set; } = string.Empty;

    public abstract Dictionary<string, object> ToDictionary();

    public abstract void Update(JsonObject payload);

    public abstract string ToState();
}

public sealed class TextSetting(string key, string label, string description, string defaultValue)
    : Setting<string>(key, label, description, defaultValue)
{
    public string Placeholder { get; set; } = string.Empty;

    public override Dictionary<string, object> ToDictionary() => new()
    {
        { "type", "Input.Text" },
        { "title", Label },
        { "id", Key },
        { "label", Description },
        { "value", Value ?? string.Empty },
        { "placeholder", Placeholder },
        { "isRequired", IsRequired },
        { "errorMessage", ErrorMessage },
    };

    public override void Update(JsonObject payload)
    {
        if (payload[Key] is JsonNode node)
        {
            Value = node.GetValue<string>();
        }
    }

    public override string ToState() => $"\"{Key}\": {JsonSerializer.Serialize(Value)}";
}

public sealed class ToggleSetting(string key, string label, string description, bool defaultValue)
    : Setting<bool>(key, label, description, defaultValue)
{
    public override Dictionary<string, object> ToDictionary() => new()
    {
        { "type", "Input.Toggle" },
        { "title", Label },
        { "id", Key },
        { "label", Description },
        { "value", Value ? "true" : "false" },
        { "isRequired", IsRequired },
        { "errorMessage", ErrorMessage },
    };

    // A form sends a toggle as the text "true" or "false"; the settings file holds a JSON boolean.
    public override void Update(JsonObject payload)
    {
        if (bool.TryParse(payload[Key]?.ToString(), out var value))
        {
            Value = value;
        }
    }

    public override string ToState() => $"\"{Key}\": {(Value ? "true" : "false")}";
}

public sealed class Settings : ICommandSettings
{
    private readonly List<ISettingsForm> _settings = [];

    public Settings() => SettingsPage = new SettingsForm(this);

    public event TypedEventHandler<object, Settings>? SettingsChanged;

    public IContentPage SettingsPage { get; }

    public void Add<T>(Setting<T> setting) => _settings.Add(setting);

    public string ToJson() => $"{{{string.Join(", ", _settings.Select(setting => setting.ToState()))}}}";

    public void Update(string data)
    {
        var payload = JsonNode.Parse(data)!.AsObject();
        foreach (var setting in _settings)
        {
            setting.Update(payload);
        }
    }

    internal string ToFormJson() => JsonSerializer.Serialize(new
    {
        type = "AdaptiveCard",
        version = "1.5",
        body = _settings.Select(setting => setting.ToDictionary()),
        actions = new[] { new { type = "Action.Submit", title = "Save" } },
    });

    internal void RaiseSettingsChanged() => SettingsChanged?.Invoke(this, this);

    /// <summary>
    /// The settings page and its one form: submitting it applies the values and raises SettingsChanged.
    /// </summary>
    private sealed class SettingsForm(Settings settings) : IContentPage, IFormContent
    {
        public string Name => "Settings";

        public IIconInfo? Icon => null;

        public string Title => "Settings";

        public bool IsLoading => false;

        public string TemplateJson => settings.ToFormJson();

        public IContent[] GetContent() => [this];

        public ICommandResult SubmitForm(string inputs, string data)
        {
            settings.Update(inputs);
            settings.RaiseSettingsChanged();
            return CommandResult.KeepOpen();
        }
    }
}

public abstract class JsonSettingsManager
{
    public Settings Settings { get; } = new();

    public string FilePath { get; protected set; } = string.Empty;

    /// <summary>
    /// The toolkit's LoadSettings throws when FilePath is empty. This stub has no such check, so an
    /// empty path simply loads nothing.
    /// </summary>
    public void LoadSettings()
    {
        if (File.Exists(FilePath))
        {
            Settings.Update(File.ReadAllText(FilePath));
        }
    }

    /// <summary>
    /// The toolkit merges these values into the JSON already in the file. This stub overwrites the
    /// whole file with only the registered settings.
    /// </summary>
    public void SaveSettings() => File.WriteAllText(FilePath, Settings.ToJson());
}

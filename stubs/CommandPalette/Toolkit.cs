// Stand-in for the Command Palette SDK's Toolkit (NuGet Microsoft.CommandPalette.Extensions), which
// is not served here: the helper classes Olive builds on, with only the members it calls.
namespace Microsoft.CommandPalette.Extensions.Toolkit;

public sealed class IconData(string icon) : IIconData
{
    public string Icon { get; } = icon;
}

public sealed class IconInfo(string icon) : IIconInfo
{
    public IIconData Light { get; } = new IconData(icon);
}

public static class IconHelpers
{
    public static IconInfo FromRelativePath(string path) => new(Path.Combine(AppContext.BaseDirectory, path));
}

public static class Utilities
{
    /// <summary>
    /// The folder under the user's local application data where an extension keeps its settings.
    /// </summary>
    public static string BaseSettingsPath(string applicationName) =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), applicationName);
}

public sealed class CommandResult : ICommandResult
{
    public CommandResultKind Kind { get; private init; }

    public static CommandResult Dismiss() => new() { Kind = CommandResultKind.Dismiss };

    public static CommandResult KeepOpen() => new() { Kind = CommandResultKind.KeepOpen };
}

public abstract class InvokableCommand : IInvokableCommand
{
    public string Name { get; set; } = string.Empty;

    public IIconInfo? Icon { get; set; }

    public abstract ICommandResult Invoke();

    public ICommandResult Invoke(object? sender) => Invoke();
}

public class CommandItem : ICommandItem
{
    public CommandItem()
    {
    }

    public CommandItem(ICommand command) => Command = command;

    public ICommand? Command { get; set; }

    public IIconInfo? Icon { get; set; }

    public string Title { get; set; } = string.Empty;

    public string Subtitle { get; set; } = string.Empty;
}

public class ListItem(ICommand command) : CommandItem(command), IListItem
{
}

public sealed class GalleryGridLayout : IGridProperties
{
    public bool ShowTitle { get; set; }

    public bool ShowSubtitle { get; set; }
}

public sealed class ItemsChangedEventArgs(int totalItems) : IItemsChangedEventArgs
{
    public int TotalItems { get; } = totalItems;
}

public sealed class PropChangedEventArgs(string propertyName) : IPropChangedEventArgs
{
    public string PropertyName { get; } = propertyName;
}

public sealed class StatusMessage : IStatusMessage
{
    public string Message { get; set; } = string.Empty;

    public MessageState State { get; set; }
}

/// <summary>
/// Shows its message through the host for Duration milliseconds, then hides it.
/// </summary>
public sealed class ToastStatusMessage(StatusMessage message)
{
    public int Duration { get; set; } = 2500;

    public void Show()
    {
        ExtensionHost.Host?.ShowStatus(message);
        _ = Task.Delay(Duration).ContinueWith(_ => ExtensionHost.Host?.HideStatus(message), TaskScheduler.Default);
    }
}

/// <summary>
/// The host the palette handed to the extension's provider.
/// </summary>
public static class ExtensionHost
{
    public static IExtensionHost? Host { get; private set; }

    public static void Initialize(IExtensionHost host) => Host = host;
}

public abstract class CommandProvider : ICommandProvider
{
    public string Id { get; protected set; } = string.Empty;

    public string DisplayName { get; protected set; } = string.Empty;

    public IIconInfo? Icon { get; protected set; }

    public ICommandSettings? Settings { get; protected set; }

    public abstract ICommandItem[] TopLevelCommands();

    public void InitializeWithHost(IExtensionHost host) => ExtensionHost.Initialize(host);
}

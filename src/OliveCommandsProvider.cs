using Microsoft.CommandPalette.Extensions;
using Microsoft.CommandPalette.Extensions.Toolkit;
using Olive.Helpers;
using Olive.Pages;

namespace Olive;

/// <summary>
/// One SettingsManager is shared by the settings form and the picker page, so a saved change
/// reaches the next search and copy.
/// </summary>
internal sealed class OliveCommandsProvider : CommandProvider
{
    private readonly ICommandItem[] _commands;

    public OliveCommandsProvider()
    {
        var settingsManager = new SettingsManager();
        var page = new GifPickerPage(settingsManager);

        Id = "Olive";
        DisplayName = "Olive";
        Icon = page.Icon;
        Settings = settingsManager.Settings;
        _commands = [new CommandItem(page) { Title = DisplayName, Icon = page.Icon }];
    }

    public override ICommandItem[] TopLevelCommands() => _commands;
}

/*
 * Turns search states and Klipy results into palette items. Each fixed state is a command item
 * with a title, a subtitle and the one shared icon. Each GIF becomes a list item whose command
 * copies that GIF and whose icon is the GIF's thumbnail URL.
 */
using Microsoft.CommandPalette.Extensions;
using Microsoft.CommandPalette.Extensions.Toolkit;
using Olive.Commands;
using Olive.Helpers;
using Olive.Klipy;
using System;

namespace Olive.Pages;

/// <summary>
/// Builds the page's GIF items and the empty content shown in place of results.
/// </summary>
internal sealed class GifListItemFactory
{
	private readonly IIconInfo _icon;
	private readonly SettingsManager _settingsManager;

	public GifListItemFactory(IIconInfo icon, SettingsManager settingsManager)
	{
		_icon = icon;
		_settingsManager = settingsManager;
	}

	public ICommandItem InitialContent() => Content("Search for GIFs", "Type to search Klipy.");

	public ICommandItem MissingApiKeyContent() => Content("Klipy API key missing", "Set your Klipy API key in Olive's settings.");

	public ICommandItem LoadingContent(string search) => Content("Searching...", $"Looking for \"{search}\" on Klipy.");

	public ICommandItem NoResultsContent(string search) => Content("No GIFs found", $"Klipy has no GIFs for \"{search}\".");

	/// <summary>
	/// The exception's message becomes the subtitle unchanged, so an HTTP status such as 401 from a
	/// failed search reaches the user.
	/// </summary>
	public ICommandItem SearchErrorContent(Exception exception) => Content("Could not search Klipy", exception.Message);

	public IListItem CreateGifItem(KlipyGif gif)
	{
		return new ListItem(new CopyGifCommand(gif, _settingsManager))
		{
			Title = gif.Title,
			Icon = new IconInfo(gif.ThumbnailGifUrl.ToString()),
		};
	}

	private CommandItem Content(string title, string subtitle)
	{
		return new CommandItem
		{
			Title = title,
			Subtitle = subtitle,
			Icon = _icon,
		};
	}
}

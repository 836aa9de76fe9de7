/*
 * Builds a Command Palette list page that searches Klipy as the user types and shows the results
 * in a gallery grid. Each change to SearchText cancels the pending search, bumps _searchVersion
 * and starts SearchAfterDebounceAsync. That method waits 350 ms, fetches up to the configured
 * result count page by page, and publishes the items through ReplaceState. The version counter and
 * the cancellation token let an older search notice it has been superseded and drop its work.
 * Items are stored in GifPickerPageState behind _stateLock, and the ItemsChanged and PropChanged
 * events tell the host to read items, Title, IsLoading and EmptyContent again.
 */
using Microsoft.CommandPalette.Extensions;
using Microsoft.CommandPalette.Extensions.Toolkit;
using Olive.Helpers;
using Olive.Klipy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Olive.Pages;

internal sealed class GifPickerPage : IDynamicListPage, INotifyItemsChanged, INotifyPropChanged
{
	/// <summary>
	/// Sets the largest per_page sent in a single request.
	/// </summary>
	private const int KlipyMaxPageSize = 50;
	/// <summary>
	/// Text typed within this delay cancels the earlier wait, so only the settled text reaches the
	/// network.
	/// </summary>
	private static readonly TimeSpan SearchDebounceDelay = TimeSpan.FromMilliseconds(350);

	/// <summary>
	/// Guards only _state, because the host can call GetItems while a background search is
	/// replacing the items.
	/// </summary>
	private readonly Lock _stateLock = new();
	private readonly SettingsManager _settingsManager;
	private readonly GifListItemFactory _itemFactory;
	private readonly GifPickerPageState _state;
	private CancellationTokenSource? _searchCancellation;
	private string _searchText = string.Empty;
	private string _activeSearch = string.Empty;
	/// <summary>
	/// Goes up on every new search and on every reset. A running search compares the value it
	/// captured against this one to tell whether it is stale.
	/// </summary>
	private int _searchVersion;
	private ICommandItem? _emptyContent;
	private bool _isLoading;

	public GifPickerPage(SettingsManager settingsManager)
	{
		_settingsManager = settingsManager;
		// Icon is already set at this point because property initializers run before the
		// constructor body.
		_itemFactory = new GifListItemFactory(Icon, _settingsManager);
		_state = new GifPickerPageState();
		_emptyContent = _itemFactory.InitialContent();
	}

	public IIconInfo Icon { get; } = IconHelpers.FromRelativePath("Assets\\StoreLogo.png");

	public string Id => string.Empty;

	public string Name => "Olive GIF Picker";

	public string Title { get; private set; } = "Olive";

	public OptionalColor AccentColor => default;

	public IGridProperties GridProperties { get; } = new Microsoft.CommandPalette.Extensions.Toolkit.GalleryGridLayout()
	{
		ShowTitle = false,
		ShowSubtitle = false,
	};

	public bool IsLoading
	{
		get => _isLoading;
		private set
		{
			// PropChanged is raised only on a real change.
			if (_isLoading == value)
			{
				return;
			}

			_isLoading = value;
			RaisePropChanged(nameof(IsLoading));
		}
	}

	public string PlaceholderText => "Search for GIFs...";

	public string SearchText
	{
		get => _searchText;
		set
		{
			// A null value is treated like clearing the box.
			value ??= string.Empty;

			// The comparison is ordinal on the raw text. "cat" followed by "cat " still restarts
			// the search, even though both trim to "cat".
			if (StringComparer.Ordinal.Equals(_searchText, value))
			{
				return;
			}

			_searchText = value;
			UpdateSearchText(value);
		}
	}

	public bool ShowDetails => false;

	public bool HasMoreItems => false;

	public IFilters? Filters => null;

	public ICommandItem? EmptyContent
	{
		get => _emptyContent;
		// Unlike IsLoading, this raises PropChanged even when the value is unchanged.
		private set
		{
			_emptyContent = value;
			RaisePropChanged(nameof(EmptyContent));
		}
	}

	public event TypedEventHandler<object, IItemsChangedEventArgs>? ItemsChanged;
	public event TypedEventHandler<object, IPropChangedEventArgs>? PropChanged;

	/// <summary>
	/// Returns a copy, so a later ReplaceItems does not change an array the host is already
	/// iterating.
	/// </summary>
	public IListItem[] GetItems()
	{
		using Lock.Scope scope = _stateLock.EnterScope();
		return _state.Snapshot();
	}

	public void LoadMore()
	{
	}

	private void UpdateSearchText(string newSearch)
	{
		// Any pending delay or request for the old text is cancelled before the new state is
		// decided.
		CancelSearch();

		string search = newSearch.Trim();
		// Cleared text empties the results, and the empty view depends on whether an API key is
		// stored.
		if (string.IsNullOrWhiteSpace(search))
		{
			ResetSearchState();
			EmptyContent = _settingsManager.HasKlipyApiKey
				? _itemFactory.InitialContent()
				: _itemFactory.MissingApiKeyContent();
			return;
		}

		int version = Interlocked.Increment(ref _searchVersion);
		CancellationTokenSource cts = new();
		_searchCancellation = cts;
		// Not awaited. The task catches its own exceptions, and the version and token tie it to
		// this text.
		_ = SearchAfterDebounceAsync(search, version, cts.Token);
	}

	private void ResetSearchState()
	{
		// Marks any in-flight search as stale, even one that is already past its token checks.
		Interlocked.Increment(ref _searchVersion);
		IsLoading = false;
		_activeSearch = string.Empty;
		ReplaceState([]);
	}

	private void CancelSearch()
	{
		CancellationTokenSource? cts = _searchCancellation;
		_searchCancellation = null;

		if (cts is null)
		{
			return;
		}

		// An ObjectDisposedException from Cancel is ignored, and the source is disposed either
		// way.
		try
		{
			cts.Cancel();
		}
		catch (ObjectDisposedException)
		{
		}

		cts.Dispose();
	}

	private async Task SearchAfterDebounceAsync(string search, int version, CancellationToken cancellationToken)
	{
		try
		{
			// Cancellation during the delay throws OperationCanceledException, which the catch
			// below swallows.
			await Task.Delay(SearchDebounceDelay, cancellationToken).ConfigureAwait(false);

			// The key is read after the delay, so a key saved while the user was typing is used.
			string? apiKey = _settingsManager.KlipyApiKey;
			if (string.IsNullOrWhiteSpace(apiKey))
			{
				// This check runs before any UI state is touched, so a superseded search changes
				// nothing.
				if (IsStale(version, cancellationToken))
				{
					return;
				}

				IsLoading = false;
				EmptyContent = _itemFactory.MissingApiKeyContent();
				ReplaceState([]);
				return;
			}

			if (IsStale(version, cancellationToken))
			{
				return;
			}

			// Setting _activeSearch lets UpdateTitle show a count for this search.
			_activeSearch = search;
			IsLoading = true;
			EmptyContent = _itemFactory.LoadingContent(search);
			UpdateTitle();

			List<KlipyGif> gifs = await SearchResultsAsync(apiKey, search, _settingsManager.ResultCount, cancellationToken).ConfigureAwait(false);

			// Results that arrive after a newer search has started are dropped.
			if (IsStale(version, cancellationToken))
			{
				return;
			}

			if (gifs.Count == 0)
			{
				EmptyContent = _itemFactory.NoResultsContent(search);
				ReplaceState([]);
				return;
			}

			IListItem[] results = gifs.Select(_itemFactory.CreateGifItem).ToArray();
			ReplaceState(results);
		}
		catch (OperationCanceledException)
		{
		}
		catch (Exception ex)
		{
			// The error is shown only when this is still the newest search.
			if (version == _searchVersion)
			{
				ShowSearchError(ex);
			}
		}
		finally
		{
			// Only the newest search clears the loading flag, so an older one finishing cannot
			// hide a newer search's spinner.
			if (version == _searchVersion)
			{
				IsLoading = false;
			}
		}
	}

	private static async Task<List<KlipyGif>> SearchResultsAsync(
		string apiKey,
		string search,
		int resultCount,
		CancellationToken cancellationToken)
	{
		// A resultCount of zero skips the loop and returns an empty list with no request.
		List<KlipyGif> gifs = new(resultCount);
		int page = 1;

		while (gifs.Count < resultCount)
		{
			// Every page keeps one size, because page N starts after N - 1 pages of that size. For
			// example, a resultCount of 120 requests three pages of 50 and keeps 20 of the last.
			int perPage = Math.Min(KlipyMaxPageSize, resultCount);
			KlipySearchResult response = await KlipyClient.SearchAsync(apiKey, search, page, perPage, cancellationToken)
				.ConfigureAwait(false);

			// Take trims the last page. With a resultCount of 120, the third page of 50 keeps 20.
			gifs.AddRange(response.Gifs.Take(resultCount - gifs.Count));

			// Stopping on an empty page as well as on HasMore keeps the loop from requesting pages
			// forever.
			if (!response.HasMore || response.Gifs.Count == 0)
			{
				break;
			}

			page++;
		}

		return gifs;
	}

	private void ShowSearchError(Exception ex)
	{
		IsLoading = false;
		EmptyContent = _itemFactory.SearchErrorContent(ex);
		ReplaceState([]);
	}

	/// <summary>
	/// The items are replaced under the lock, but the events are raised after the lock is released,
	/// so handlers do not run while it is held.
	/// </summary>
	private void ReplaceState(IListItem[] items)
	{
		int displayItemCount;
		using (Lock.Scope scope = _stateLock.EnterScope())
		{
			_state.ReplaceItems(items);
			displayItemCount = _state.DisplayItemCount;
		}

		RaiseItemsChanged(displayItemCount);
		UpdateTitle();
	}

	private int DisplayItemCount()
	{
		using Lock.Scope scope = _stateLock.EnterScope();
		return _state.DisplayItemCount;
	}

	private bool IsStale(int version, CancellationToken cancellationToken)
	{
		// A search is stale once a newer version exists or its token has been cancelled.
		return version != _searchVersion || cancellationToken.IsCancellationRequested;
	}

	private void UpdateTitle()
	{
		int itemCount = DisplayItemCount();
		// A count appears only while a search is active and has results. For example, 20 items
		// gives "Olive - 20 GIFs loaded".
		string title = string.IsNullOrWhiteSpace(_activeSearch) || itemCount == 0
			? "Olive"
			: $"Olive - {itemCount} GIFs loaded";

		if (StringComparer.Ordinal.Equals(Title, title))
		{
			return;
		}

		Title = title;
		RaisePropChanged(nameof(Title));
	}

	private void RaiseItemsChanged(int count)
	{
		ItemsChanged?.Invoke(this, new Microsoft.CommandPalette.Extensions.Toolkit.ItemsChangedEventArgs(count));
	}

	private void RaisePropChanged(string propertyName)
	{
		PropChanged?.Invoke(this, new Microsoft.CommandPalette.Extensions.Toolkit.PropChangedEventArgs(propertyName));
	}
}

/*
 * Holds the page's current list items. The page replaces them all at once and reads copies, always
 * under its own lock.
 */
using Microsoft.CommandPalette.Extensions;
using System.Collections.Generic;

namespace Olive.Pages;

internal sealed class GifPickerPageState
{
	private readonly List<IListItem> _items = [];

	public int DisplayItemCount => _items.Count;

	public IListItem[] Snapshot()
	{
		return _items.ToArray();
	}

	public void ReplaceItems(IListItem[] items)
	{
		_items.Clear();
		_items.AddRange(items);
	}
}

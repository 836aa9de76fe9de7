/*
 * Holds one usable search result: its id, title, preview URL and send URL.
 */
using System;

namespace Olive.Klipy;

internal sealed record KlipyGif(
	string Id,
	string Title,
	Uri ThumbnailGifUrl,
	Uri GifUrl);

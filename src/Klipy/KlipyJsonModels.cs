/*
 * Records that System.Text.Json fills from a search response, where the items sit inside a nested
 * data object. HasNext is nullable so that its absence can be detected. KlipySearchResult is what
 * SearchAsync returns.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Olive.Klipy;

internal sealed record KlipySearchResponse(
	[property: JsonPropertyName("result")] bool Result,
	[property: JsonPropertyName("data")] KlipySearchData? Data);

internal sealed record KlipySearchData(
	[property: JsonPropertyName("data")] KlipyItem[]? Items,
	[property: JsonPropertyName("has_next")] bool? HasNext);

internal sealed record KlipySearchResult(
	IReadOnlyList<KlipyGif> Gifs,
	bool HasMore);

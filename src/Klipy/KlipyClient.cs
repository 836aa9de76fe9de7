/*
 * Sends GIF searches to the Klipy HTTP API and downloads GIF files, all through one shared
 * HttpClient. SearchAsync checks the key, builds the request URL with BuildSearchUri, and turns
 * the response status into an empty result, an exception or a JSON body. It then hands the raw
 * items to ConvertResults, which keeps only the entries it can use. Callers page through results
 * by calling SearchAsync with rising page numbers until HasMore is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Olive.Klipy;

internal sealed class KlipyClient
{
	/// <summary>
	/// KLIPY_BASE_URL points the client at another server, such as a local stand-in.
	/// </summary>
	private static readonly string BaseUrl = Environment.GetEnvironmentVariable("KLIPY_BASE_URL") ?? "https://api.klipy.com";

	/// <summary>
	/// Every request from both public methods goes through this one static instance, so the
	/// 12-second Timeout covers searches and downloads alike.
	/// </summary>
	private static readonly HttpClient HttpClient = new()
	{
	    Timeout = TimeSpan.FromSeconds(12),
	};

	public static async Task<KlipySearchResult> SearchAsync(
	    string apiKey,
	    string query,
	    int page,
	    int perPage,
	    CancellationToken cancellationToken)
	{
		// A blank or whitespace key fails here, before any network call is made.
		if (string.IsNullOrWhiteSpace(apiKey))
		{
			throw new InvalidOperationException("The Klipy API key is missing. Set it in Olive settings.");
		}

		Uri uri = BuildSearchUri(apiKey, query, page, perPage);

		using HttpResponseMessage response = await HttpClient.GetAsync(
			uri,
			HttpCompletionOption.ResponseHeadersRead,
			cancellationToken).ConfigureAwait(false);

		// A 204 reply counts as an empty last page rather than an error.
		if (response.StatusCode == HttpStatusCode.NoContent)
		{
			return new KlipySearchResult([], false);
		}

		// Any other non-success status becomes an exception that carries the status code, so
		// callers can read it.
		if (!response.IsSuccessStatusCode)
		{
			throw new HttpRequestException(
				$"Klipy returned {(int)response.StatusCode} {response.ReasonPhrase}.",
				null,
				response.StatusCode);
		}

		// The body is read here rather than by GetAsync, because ResponseHeadersRead returned as
		// soon as the headers arrived.
		KlipySearchResponse? payload = await response.Content
			.ReadFromJsonAsync<KlipySearchResponse>(KlipyJsonContext.Default.KlipySearchResponse, cancellationToken)
			.ConfigureAwait(false);

		// A JSON null body and a body whose result flag is false are both treated as failures.
		if (payload is null || !payload.Result)
		{
			throw new HttpRequestException("Klipy did not return a usable result.");
		}

		KlipyItem[] items = payload.Data?.Items ?? [];
		// When has_next is missing, a full page is taken to mean more pages exist. For example,
		// with perPage 50, 50 items gives true and 37 items gives false.
		bool hasMore = payload.Data?.HasNext ?? items.Length >= perPage;

		return new KlipySearchResult(ConvertResults(items), hasMore);
	}

	/// <summary>
	/// Reads the whole response body into one array in memory.
	/// </summary>
	public static async Task<byte[]> DownloadGifBytesAsync(Uri gifUrl, CancellationToken cancellationToken)
	{
		using HttpResponseMessage response = await HttpClient.GetAsync(
			gifUrl,
			HttpCompletionOption.ResponseHeadersRead,
			cancellationToken).ConfigureAwait(false);

		if (!response.IsSuccessStatusCode)
		{
			throw new HttpRequestException(
				$"Download failed ({(int)response.StatusCode}).",
				null,
				response.StatusCode);
		}

		return await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
	}

	private static Uri BuildSearchUri(string apiKey, string query, int page, int perPage)
	{
		// The key is escaped so that any reserved characters stay inside its single path segment.
		string basePath = $"{BaseUrl}/api/v1/{Uri.EscapeDataString(apiKey)}/gifs/search";
		// Numbers use InvariantCulture so their digits are not written in a local format.
		Dictionary<string, string> parameters = new()
		{
			["page"] = page.ToString(System.Globalization.CultureInfo.InvariantCulture),
			["per_page"] = perPage.ToString(System.Globalization.CultureInfo.InvariantCulture),
			["q"] = query,
		};

		// Each key and value is percent-encoded, so a query of "cat dog" is sent as q=cat%20dog.
		string queryString = string.Join("&", parameters.Select(pair =>
			$"{Uri.EscapeDataString(pair.Key)}={Uri.EscapeDataString(pair.Value)}"));

		return new Uri($"{basePath}?{queryString}");
	}

	/// <summary>
	/// Items without an id or without absolute URLs are skipped, so the returned list can be
	/// shorter than the input.
	/// </summary>
	private static List<KlipyGif> ConvertResults(KlipyItem[] items)
	{
		if (items is null || items.Length == 0)
		{
			return [];
		}

		List<KlipyGif> gifs = new(items.Length);
		foreach (KlipyItem item in items)
		{
			// The slug is preferred as the id, and Id, formatted with the invariant culture, is
			// used only when the slug is blank.
			string? id = string.IsNullOrWhiteSpace(item.Slug) ? item.Id?.ToString(System.Globalization.CultureInfo.InvariantCulture) : item.Slug;
			// The preview takes the smallest rendition first and the send URL takes the largest
			// first. An item with only an md rendition uses the same URL for both.
			string? previewUrl = item.File?.Sm?.Gif?.Url
			    ?? item.File?.Md?.Gif?.Url
			    ?? item.File?.Hd?.Gif?.Url;
			string? sendUrl = item.File?.Hd?.Gif?.Url
			    ?? item.File?.Md?.Gif?.Url
			    ?? item.File?.Sm?.Gif?.Url;

			// Uri.TryCreate returns false for a null or relative string, so a missing rendition
			// drops the item.
			if (string.IsNullOrWhiteSpace(id)
			    || !Uri.TryCreate(previewUrl, UriKind.Absolute, out Uri? previewUri)
			    || !Uri.TryCreate(sendUrl, UriKind.Absolute, out Uri? sendUri))
			{
				continue;
			}

			// The title is HTML-decoded and then trimmed, so "Tom &amp; Jerry " becomes "Tom &
			// Jerry". A blank title gets the fixed fallback.
			string title = string.IsNullOrWhiteSpace(item.Title) ? "GIF Klipy" : WebUtility.HtmlDecode(item.Title).Trim();
			gifs.Add(new KlipyGif(id, title, previewUri, sendUri));
		}

		return gifs;
	}
}

/*
 * Records that System.Text.Json fills from a JSON item, which nests three size variants that each
 * hold a GIF URL.
 */
using System.Text.Json.Serialization;

namespace Olive.Klipy;

/// <summary>
/// Id, Slug and Title are nullable, so fields missing from the JSON come back as null.
/// </summary>
internal sealed record KlipyItem(
    [property: JsonPropertyName("id")] long? Id,
    [property: JsonPropertyName("slug")] string? Slug,
    [property: JsonPropertyName("title")] string? Title,
    [property: JsonPropertyName("file")] KlipyFile File);

internal sealed record KlipyFile(
    [property: JsonPropertyName("hd")] KlipyFileSize Hd,
    [property: JsonPropertyName("md")] KlipyFileSize Md,
    [property: JsonPropertyName("sm")] KlipyFileSize Sm);

internal sealed record KlipyFileSize([property: JsonPropertyName("gif")] KlipyMediaFormat Gif);

/// <summary>
/// Only url is mapped here; by default, other keys under gif are ignored.
/// </summary>
internal sealed record KlipyMediaFormat([property: JsonPropertyName("url")] string Url);

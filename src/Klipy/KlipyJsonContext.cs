using System.Text.Json.Serialization;

namespace Olive.Klipy;

/// <summary>
/// Source-generated so that reading a search response needs no reflection.
/// </summary>
[JsonSerializable(typeof(KlipySearchResponse))]
internal sealed partial class KlipyJsonContext : JsonSerializerContext
{
}

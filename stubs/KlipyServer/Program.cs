// Stand-in for the Klipy web API, which can't be reached here: a minimal API on loopback that
// answers Olive's GIF search from its own catalogue and serves each GIF's bytes.
// Start: dotnet KlipyServer.dll --urls http://127.0.0.1:PORT --ApiKey KEY
using Microsoft.AspNetCore.Mvc;

var app = WebApplication.Create(args);
var apiKey = app.Configuration["ApiKey"] ?? throw new InvalidOperationException("Start it with --ApiKey KEY.");
string[] renditions = ["sm", "md", "hd"];

// 64 GIFs, one for each mood and animal, so that a broad search spans more than one page of 50.
string[] moods = ["Happy", "Sad", "Angry", "Sleepy", "Excited", "Confused", "Dancing", "Waving"];
string[] animals = ["Cat", "Dog", "Panda", "Fox", "Owl", "Otter", "Penguin", "Koala"];
var catalogue = moods.SelectMany(mood => animals.Select(animal => $"{mood} {animal} GIF")).ToArray();

app.MapGet("/api/v1/{key}/gifs/search", (
    HttpRequest request,
    string key,
    string? q,
    int page = 1,
    [FromQuery(Name = "per_page")] int perPage = 24) =>
{
    if (key != apiKey)
    {
        return Results.Unauthorized();
    }

    var words = (q ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var matches = catalogue
        .Select((title, index) => (Id: index + 1, Title: title))
        .Where(gif => words.All(word => gif.Title.Contains(word, StringComparison.OrdinalIgnoreCase)))
        .ToList();
    var media = $"{request.Scheme}://{request.Host}/media";
    var items = matches.Skip((page - 1) * perPage).Take(perPage).Select(gif => new
    {
        id = gif.Id,
        slug = $"gif-{gif.Id}",
        title = gif.Title,
        file = renditions.ToDictionary(size => size, size => new { gif = new { url = $"{media}/{gif.Id}/{size}.gif" } }),
    });

    return Results.Json(new { result = true, data = new { data = items, has_next = page * perPage < matches.Count } });
});

// A 1x1 GIF whose colour encodes the GIF and the rendition, so each download differs.
app.MapGet("/media/{id:int}/{size}.gif", (int id, string size) =>
    id < 1 || id > catalogue.Length || !renditions.Contains(size)
        ? Results.NotFound()
        : Results.Bytes(
            [
                .. "GIF89a"u8, 1, 0, 1, 0, 0x80, 0, 0,
                (byte)id, (byte)Array.IndexOf(renditions, size), 0x99, 0, 0, 0,
                0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0, 2, 2, 0x44, 0x01, 0, 0x3B,
            ],
            "image/gif"));

app.Run();

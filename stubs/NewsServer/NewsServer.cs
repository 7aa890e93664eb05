// Stand-in for the news web service that the app reads its feeds from, which cannot be had here. It answers the
// URLs of ApiConstants with JSON computed from data/news.json (the category tree, banners, social links, stories
// with their category id, and the breaking-news slots) and serves the pictures in data/images.
using System.Text.Json.Nodes;
using Microsoft.Extensions.FileProviders;

public static class NewsServer
{
    const int PageSize = 10;

    public static void Main(string[] args)
    {
        Create(args).Run();
    }

    /// <summary>
    /// Builds the server; it listens where --urls says.
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        string dataFolder = Path.Combine(AppContext.BaseDirectory, "data");
        JsonObject data = JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "news.json"))).AsObject();
        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = new PhysicalFileProvider(Path.Combine(dataFolder, "images")),
            RequestPath = "/images"
        });

        JsonArray categories = data["categories"].AsArray();
        var names = new Dictionary<string, string>();
        void addNames(JsonArray tree)
        {
            foreach (JsonNode category in tree)
            {
                names[(string)category["id"]] = (string)category["nepalias_en"];
                addNames(category["child"].AsArray());
            }
        }
        addNames(categories);
        // Newest first: a higher id is a later story.
        List<JsonNode> stories = data["stories"].AsArray().OrderByDescending(s => long.Parse((string)s["id"])).ToList();

        app.MapGet("/category", () => success(categories.DeepClone()));
        app.MapGet("/banner", (HttpRequest request) => success(new JsonArray(data["banners"].AsArray()
            .Select(b => (JsonNode)new JsonObject { ["name"] = b["name"].DeepClone(), ["image"] = pictureUrl(request, b["image"]) }).ToArray())));
        app.MapGet("/facebook", () => success(data["facebook"].DeepClone()));
        app.MapGet("/twitter", () => success(data["twitter"].DeepClone()));
        app.MapGet("/latestnews", (HttpRequest request) =>
            success(storyList(request, stories.Take(PageSize)), stories.Count));
        app.MapGet("/breakingnews", (HttpRequest request) =>
        {
            var answer = new JsonObject { ["code"] = 200, ["status"] = "success" };
            foreach (var slot in data["breaking"].AsObject())
            {
                JsonNode story = stories.FirstOrDefault(s => (string)s["id"] == (string)slot.Value);
                answer[slot.Key] = story == null ? null : storyJson(request, story);
            }
            return Results.Json(answer);
        });
        app.MapGet("/categorynews", (HttpRequest request, int? offset, string category) =>
        {
            if (category == null || !names.ContainsKey(category))
            {
                return Results.Json(new JsonObject { ["code"] = 404, ["status"] = "error", ["message"] = "Unknown category." }, statusCode: 404);
            }
            List<JsonNode> inCategory = stories.Where(s => (string)s["category"] == category).ToList();
            return success(storyList(request, inCategory.Skip(Math.Max(0, offset ?? 0)).Take(PageSize)), inCategory.Count);
        });

        JsonArray storyList(HttpRequest request, IEnumerable<JsonNode> list)
        {
            return new JsonArray(list.Select(s => (JsonNode)storyJson(request, s)).ToArray());
        }

        JsonObject storyJson(HttpRequest request, JsonNode story)
        {
            var json = new JsonObject();
            foreach (string field in new[] { "id", "title", "url", "body", "created" })
            {
                json[field] = story[field].DeepClone();
            }
            foreach (string field in new[] { "image", "coverimage", "thumbimage" })
            {
                json[field] = pictureUrl(request, story[field]);
            }
            json["categoryName"] = names[(string)story["category"]];
            return json;
        }

        return app;
    }

    static IResult success(JsonNode data, int? total = null)
    {
        var answer = new JsonObject { ["code"] = 200, ["status"] = "success", ["data"] = data };
        if (total != null)
        {
            answer["total"] = total;
        }
        return Results.Json(answer);
    }

    /// <summary>
    /// A picture's absolute URL on the address the request came to; no picture stays null.
    /// </summary>
    static JsonNode pictureUrl(HttpRequest request, JsonNode file)
    {
        return file == null ? null : $"{request.Scheme}://{request.Host}/images/{(string)file}";
    }
}

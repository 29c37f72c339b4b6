// Stand-in for the two servers that the App calls and that can't be had here: the OpenID Connect
// sign-in server (discovery, password and refresh-token grants) and the form-processing API
// (report types, form processing, version check). Not a real identity server: tokens are random
// strings kept in memory, users and the client are read from appsettings.json.
using System.Buffers.Binary;
using System.Net;
using System.Text;
using System.Text.Json;
using ZENVOLIN.ZENMEREN.Domain.Models;

namespace ZENVOLIN.ZENMEREN.FormServer;

public static class StandInServer
{
    private static readonly byte[] PngSignature = [137, 80, 78, 71, 13, 10, 26, 10];

    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory
        }).Build();
        var config = app.Configuration;
        var tokens = new TokenStore(TimeSpan.FromSeconds(config.GetValue<int>("AccessTokenLifetimeSeconds")));
        var reports = JsonSerializer.Deserialize<ReportMetadata[]>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "reports.json")));

        // Only issuer, token endpoint and key set address are returned. OpenID Connect Discovery
        // also requires fields such as authorization_endpoint and response_types_supported, which
        // this stub leaves out.
        app.MapGet("/.well-known/openid-configuration", (HttpRequest request) =>
        {
            var issuer = $"{request.Scheme}://{request.Host}{request.PathBase}";
            return Results.Json(new Dictionary<string, string>
            {
                ["issuer"] = issuer,
                ["token_endpoint"] = issuer + "/connect/token",
                ["jwks_uri"] = issuer + "/.well-known/jwks"
            });
        });
        // This stub returns an empty key set, unlike a real OpenID Connect provider, which
        // publishes here the public keys its tokens are signed with.
        app.MapGet("/.well-known/jwks", () => Results.Json(new { keys = Array.Empty<object>() }));

        app.MapPost("/connect/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (!IsKnownClient(request, config))
            {
                // A client that fails the check gets 400 here. OAuth 2.0 calls for 401 with a
                // WWW-Authenticate header when the client authenticated through the Authorization
                // header.
                return OAuthError("invalid_client");
            }

            string user;
            switch (form["grant_type"].ToString())
            {
                case "password":
                    user = form["username"].ToString();
                    if (user.Length == 0 || config[$"Users:{user}"] != form["password"].ToString())
                    {
                        return OAuthError("invalid_grant");
                    }
                    break;
                case "refresh_token":
                    if (!tokens.Redeem(form["refresh_token"].ToString(), out user))
                    {
                        return OAuthError("invalid_grant");
                    }
                    break;
                default:
                    return OAuthError("unsupported_grant_type");
            }

            var (accessToken, refreshToken) = tokens.Issue(user);
            return Results.Json(new Dictionary<string, object>
            {
                ["access_token"] = accessToken,
                ["refresh_token"] = refreshToken,
                ["token_type"] = "Bearer",
                ["expires_in"] = (int)tokens.Lifetime.TotalSeconds
            });
        });

        app.MapGet("/FormProcess", (HttpRequest request) =>
            tokens.IsLive(request) ? Results.Json(reports) : Results.Unauthorized());

        app.MapPost("/FormProcess", async (HttpRequest request) =>
        {
            if (!tokens.IsLive(request))
            {
                return Results.Unauthorized();
            }

            var form = await request.ReadFormAsync();
            var data = form["data"].ToString();
            var formRequest = data.Length == 0
                ? null
                : JsonSerializer.Deserialize<FormProcessRequest>(data, JsonSerializerOptions.Web);
            var report = reports.FirstOrDefault(x => x.Id == formRequest?.FormId);
            if (report == null)
            {
                return BadRequest($"Неизвестный тип заключения: {formRequest?.FormId}");
            }

            var rows = new List<ResultFormRow>
            {
                new()
                {
                    Class = "header",
                    Columns =
                    [
                        new ResultFormColumn { Content = "Параметр" },
                        new ResultFormColumn { Content = "Значение", Tooltip = "Значение, выбранное оператором" }
                    ]
                }
            };
            foreach (var chosen in formRequest.ParamValues ?? [])
            {
                var param = report.Params.FirstOrDefault(x => x.Id == chosen.Name);
                var value = param?.ParamValues.FirstOrDefault(x => x.Value == chosen.Value);
                if (value == null)
                {
                    return BadRequest($"Недопустимое значение параметра {chosen.Name}: {chosen.Value}");
                }

                rows.Add(new ResultFormRow
                {
                    Columns =
                    [
                        new ResultFormColumn { Content = WebUtility.HtmlEncode(param.Name) },
                        new ResultFormColumn { Content = WebUtility.HtmlEncode(value.Name) }
                    ]
                });
            }

            var image = new MemoryStream();
            var file = form.Files.GetFile("image");
            if (file != null)
            {
                await file.CopyToAsync(image);
            }

            var png = image.ToArray();
            if (png.Length < 24 || !png.AsSpan(0, 8).SequenceEqual(PngSignature) ||
                Encoding.ASCII.GetString(png, 12, 4) != "IHDR")
            {
                return BadRequest("Снимок отсутствует или не является изображением PNG.");
            }

            var width = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16));
            var height = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20));
            rows.Add(new ResultFormRow
            {
                Columns = [new ResultFormColumn { Content = $"Параметров: {rows.Count - 1}", Colspan = 2 }]
            });
            return Results.Json(new ResultForm
            {
                Title = report.Title,
                Description = $"Снимок {width}×{height} пикселей",
                Rows = rows.ToArray(),
                Footer = $"<p>Обработано: {DateTime.Now:dd.MM.yyyy HH:mm}</p>"
            });
        });

        app.MapGet("/CheckVersion", () => Results.Json(new VersionModel
        {
            Version = Version.Parse(config["LatestVersion:Version"]),
            DownloadUrl = config["LatestVersion:DownloadUrl"]
        }));

        return app;
    }

    /// <summary>
    /// The client id and secret come in the Basic header, each form-encoded before base64.
    /// </summary>
    private static bool IsKnownClient(HttpRequest request, IConfiguration config)
    {
        var header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("Basic "))
        {
            return false;
        }

        var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header["Basic ".Length..])).Split(':', 2);
        return pair.Length == 2 && WebUtility.UrlDecode(pair[0]) == config["Client:Id"] &&
               WebUtility.UrlDecode(pair[1]) == config["Client:Secret"];
    }

    private static IResult OAuthError(string error) =>
        Results.Json(new Dictionary<string, string> { ["error"] = error }, statusCode: 400);

    private static IResult BadRequest(string message) =>
        Results.Text(message, "text/plain; charset=utf-8", statusCode: 400);
}

// Stand-in for the translation portal and the QR payment generator, which can't be reached here:
// - the portal's API under /api (tenants, projects page by page, a project's uploads, FAQs);
// - the translations site: GET / for the online check, covers under /images and packages under
//   /packages, these only with the manager's Basic credentials;
// - the update manifest /manager/version.json;
// - the QR generator /paylibo/generator/czech/image and /paylibo/generator/image, which draw the
//   payment of their query as a PNG QR code (SPD payment string).
// Everything comes from the files in data/, read at each request, so they may be edited while it runs.
using System.Globalization;
using System.Net.Http.Headers;
using System.Numerics;
using System.Text;
using System.Text.Json.Nodes;
using QRCoder;

namespace PortalServer;

public static class Portal
{
    public const int PageSize = 3;

    // The credentials the manager sends with every package download.
    public const string DownloadUser = "manager-download";
    public const string DownloadPassword = "YOUR_DOWNLOAD_PASSWORD";

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var data = Path.Combine(AppContext.BaseDirectory, "data");
        JsonNode Read(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(data, name)))!;

        app.MapGet("/", () => "ok");
        app.MapGet("/api/tenants", () => Results.Json(Read("tenants.json")));
        app.MapGet("/api/get-plugins-medias", (int tenant_id) =>
            Read("tenants.json")["data"]!.AsArray().FirstOrDefault(t => (int)t!["id"]! == tenant_id) is { } tenant ? Results.Json(tenant) : Results.NotFound());
        app.MapGet("/api/projects", (int? page) =>
        {
            var all = Read("projects.json").AsArray();
            var current = Math.Max(1, page ?? 1);
            return Results.Json(new JsonObject
            {
                ["current_page"] = current,
                ["last_page"] = Math.Max(1, (all.Count + PageSize - 1) / PageSize),
                ["data"] = new JsonArray(all.Skip((current - 1) * PageSize).Take(PageSize).Select(p => p!.DeepClone()).ToArray())
            });
        });
        app.MapGet("/api/uploads", (int game_id) =>
            Results.Json(new JsonArray(Read("uploads.json").AsArray().Where(u => (int)u!["game_id"]! == game_id).Select(u => u!.DeepClone()).ToArray())));
        app.MapGet("/api/get-faqs", () => Results.Json(Read("faqs.json")));
        app.MapGet("/manager/version.json", () => Results.Json(Read("version.json")));

        IResult Send(string folder, string name, string type)
        {
            var path = Path.Combine(data, "files", folder, Path.GetFileName(name));
            return File.Exists(path) ? Results.File(path, type) : Results.NotFound();
        }
        app.MapGet("/images/{name}", (string name) => Send("images", name, "image/png"));
        app.MapGet("/packages/{name}", (string name, HttpRequest request) =>
            HasDownloadCredentials(request) ? Send("packages", name, "application/zip") : Results.Unauthorized());

        app.MapGet("/paylibo/generator/czech/image", (string accountNumber, string bankCode, decimal amount, string currency, string? vs, string? message) =>
            QrPayment(CzechIban(accountNumber, bankCode), amount, currency, message, vs));
        app.MapGet("/paylibo/generator/image", (string iban, string? bic, decimal amount, string currency, string? message) =>
            QrPayment(string.IsNullOrEmpty(bic) ? iban : iban + "+" + bic, amount, currency, message, null));
        return app;
    }

    private static bool HasDownloadCredentials(HttpRequest request)
    {
        if (!AuthenticationHeaderValue.TryParse(request.Headers.Authorization, out var auth) || auth.Scheme != "Basic" || auth.Parameter == null)
            return false;
        try
        {
            return Encoding.ASCII.GetString(Convert.FromBase64String(auth.Parameter)) == $"{DownloadUser}:{DownloadPassword}";
        }
        catch (FormatException)
        {
            return false;
        }
    }

    /// <summary>
    /// A Czech account ("prefix-number" or "number") at a bank code as its IBAN; null when not digits.
    /// </summary>
    public static string? CzechIban(string account, string bankCode)
    {
        var parts = account.Split('-');
        var bban = bankCode.PadLeft(4, '0') + (parts.Length > 1 ? parts[0] : "").PadLeft(6, '0') + parts[^1].PadLeft(10, '0');
        if (parts.Length > 2 || bban.Length != 20 || !bban.All(char.IsAsciiDigit))
            return null;
        // ISO 13616: the country "CZ" and "00" moved to the end, C=12 and Z=35, and 98 less the rest by 97.
        var check = 98 - (int)(BigInteger.Parse(bban + "123500") % 97);
        return $"CZ{check:00}{bban}";
    }

    private static IResult QrPayment(string? account, decimal amount, string currency, string? message, string? vs)
    {
        if (account == null || amount <= 0)
            return Results.BadRequest("account and a positive amount are needed");
        var payment = new StringBuilder($"SPD*1.0*ACC:{account}*AM:{amount.ToString("0.00", CultureInfo.InvariantCulture)}*CC:{currency.ToUpperInvariant()}");
        if (!string.IsNullOrEmpty(message))
            payment.Append($"*MSG:{message.Replace("*", "")}");
        if (!string.IsNullOrEmpty(vs))
            payment.Append($"*X-VS:{vs}");
        return Results.File(PngByteQRCodeHelper.GetQRCode(payment.ToString(), QRCodeGenerator.ECCLevel.M, 8), "image/png");
    }
}

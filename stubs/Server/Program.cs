// A small working replacement for the operators' SIM registration API server (base path /simregister/api/):
// dealers come from dealers.json beside it; registrations and tokens live in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var dealers = JsonSerializer.Deserialize<List<Dealer>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "dealers.json")),
    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
var tokens = new ConcurrentDictionary<string, Dealer>();
var registrations = new List<Registration>();

Dealer Holder(HttpRequest request) => tokens.TryGetValue(request.Headers["access_token"].ToString(), out var d) ? d : null;

var api = app.MapGroup("/simregister/api");

api.MapPost("/login", (HttpRequest request, HttpResponse response) =>
{
    var dealer = dealers.FirstOrDefault(d => d.Telco == request.Headers["telco"] && d.Username == request.Headers["username"] && d.Password == request.Headers["password"]);
    if (dealer == null) return Results.Unauthorized();
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    tokens[token] = dealer;
    response.Headers["access_token"] = token;
    return Results.Json(new { id = dealer.Id });
});

api.MapPost("/check_auth", (HttpRequest request) =>
{
    var dealer = Holder(request);
    return Results.Json(new { id = dealer != null && dealer.Telco == request.Headers["telco"] ? dealer.Id : 0 });
});

api.MapPost("/updatepass", (HttpRequest request) =>
{
    var dealer = Holder(request);
    if (dealer == null) return Results.Unauthorized();
    lock (dealer)
    {
        if (dealer.Password != request.Headers["old_pass"]) return Results.Json(new { id = 0 });
        dealer.Password = request.Headers["new_pass"];
    }
    return Results.Json(new { id = dealer.Id });
});

api.MapGet("/Sim/getHistory", (HttpRequest request) =>
{
    var dealer = Holder(request);
    int limit = int.TryParse(request.Headers["limit"], out var l) ? l : int.MaxValue;
    List<Registration> own;
    lock (registrations) own = registrations.Where(r => r.Dealer == dealer).Reverse().ToList();
    return Results.Json(new
    {
        Sim = own.Take(limit).Select(r => new { lastname = r.Lastname, firstname = r.Firstname, msisdn = r.Msisdn, create_time = r.CreateTime.ToString("yyyy-MM-dd HH:mm:ss") }),
        Total = own.Count,
    });
});

api.MapGet("/Sim/checkExist/{msisdn}", (string msisdn) =>
{
    Registration found;
    lock (registrations) found = registrations.LastOrDefault(r => r.Msisdn == msisdn.Replace(" ", ""));
    return Results.Text(found == null ? "" : $"{found.Firstname} {found.Lastname}, registered at {found.CreateTime:yyyy-MM-dd HH:mm:ss}");
});

api.MapPost("/Sim/{msisdn}", async (HttpRequest request) =>
{
    var dealer = Holder(request);
    if (dealer == null) return Results.Unauthorized();
    if (!request.HasFormContentType) return Results.BadRequest();
    var form = await request.ReadFormAsync();
    var fields = new[] { "msisdn", "lastname", "firstname", "source", "sim_type" };
    var images = new[] { "sim_img", "subs_img", "id_img" };
    if (fields.Any(f => string.IsNullOrEmpty(form[f])) || images.Any(i => form.Files[i] == null)) return Results.BadRequest();
    var bytes = images.Select(i => { using var s = new MemoryStream(); form.Files[i].CopyTo(s); return s.ToArray(); }).ToArray();
    var registration = new Registration(dealer, form["msisdn"], form["lastname"], form["firstname"], form["source"], form["sim_type"], DateTime.Now,
        bytes[0], bytes[1], bytes[2]);
    lock (registrations) registrations.Add(registration);
    var described = images.Zip(bytes, (i, b) => $"{i} {b.Length} bytes{(b.Length > 2 && b[0] == 0xFF && b[1] == 0xD8 ? " JPEG" : "")}");
    Console.WriteLine($"registered {registration.Msisdn} ({registration.Firstname} {registration.Lastname}, {registration.SimType}) for dealer {dealer.Id}: {string.Join(", ", described)}");
    return Results.Json(new
    {
        msisdn = registration.Msisdn, lastname = registration.Lastname, firstname = registration.Firstname, source = registration.Source,
        sim_type = registration.SimType, create_time = registration.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"), dealer = dealer.Id,
    });
});

app.Run();

record Registration(Dealer Dealer, string Msisdn, string Lastname, string Firstname, string Source, string SimType, DateTime CreateTime,
    byte[] SimImg, byte[] SubsImg, byte[] IdImg);

class Dealer
{
    public string Telco { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public int Id { get; set; }
}

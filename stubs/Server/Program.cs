// A small working replacement for the operators' SIM registration API server (base path /simregister/api/):
// dealers come from dealers.json beside it; registrations and tokens live in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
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

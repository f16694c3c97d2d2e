// Stand-in for the remote HTTP API that GallaTor.Net.Http calls, which these machines don't have:
// a health check, a login that issues signed JWTs, and notes kept in memory behind bearer tokens.
// Its users, signing key and TokenMinutes come from appsettings.json or the command line.
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;

var builder = WebApplication.CreateBuilder(args);
var signingKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(builder.Configuration["SigningKey"]!));
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options => options.TokenValidationParameters = new TokenValidationParameters
    {
        ValidateIssuer = false,
        ValidateAudience = false,
        IssuerSigningKey = signingKey,
    });
builder.Services.AddAuthorization();

var app = builder.Build();
var users = app.Configuration.GetSection("Users").Get<User[]>() ?? [];
var notes = new ConcurrentDictionary<Guid, Note>();

IResult NotFound(Guid id) => Results.Problem($"No note has the id {id}.", statusCode: 404, title: "Note not found");

Guid Add(string title, string text)
{
    var id = Guid.NewGuid();
    notes[id] = new Note(id, title, text);
    return id;
}

IEnumerable<Note> Search(SearchRequest search)
    => notes.Values.Where(note => note.Title.Contains(search.Text) || note.Text.Contains(search.Text));

app.MapGet("/healthz", () => "Healthy");

app.MapPost("/auth/login", (Credentials credentials) =>
{
    var user = users.FirstOrDefault(u => u.Login == credentials.Login && u.Password == credentials.Password);
    if (user is null)
        return Results.Problem("Unknown login or wrong password.", statusCode: 401, title: "Login refused");

    List<Claim> claims = [new("name", user.Login), new(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString())];
    claims.AddRange(user.Roles.Select(role => new Claim("role", role)));
    var token = new JwtSecurityToken(
        claims: claims,
        expires: DateTime.UtcNow.AddMinutes(app.Configuration.GetValue("TokenMinutes", 60)),
        signingCredentials: new SigningCredentials(signingKey, SecurityAlgorithms.HmacSha256));
    return Results.Text(new JwtSecurityTokenHandler().WriteToken(token));
});

var api = app.MapGroup("/notes").RequireAuthorization();

api.MapPost("/", (Note input) => string.IsNullOrWhiteSpace(input.Title)
    ? Results.ValidationProblem(new Dictionary<string, string[]> { ["Title"] = ["A note needs a title."] })
    : Results.Text(Add(input.Title, input.Text).ToString()));

api.MapGet("/", () => notes.Values);

api.MapGet("/{id:guid}", (Guid id) => notes.TryGetValue(id, out var note) ? Results.Json(note) : NotFound(id));

api.MapGet("/{id:guid}/title", (Guid id) => notes.TryGetValue(id, out var note) ? Results.Text(note.Title) : NotFound(id));

api.MapPost("/{id:guid}/copy", (Guid id) => notes.TryGetValue(id, out var note) ? Results.Text(Add(note.Title, note.Text).ToString()) : NotFound(id));

api.MapPost("/search", (SearchRequest search) => Search(search));

api.MapPost("/find", (SearchRequest search) => Search(search).FirstOrDefault() is { } note
    ? Results.Json(note)
    : Results.Problem($"No note contains '{search.Text}'.", statusCode: 404, title: "Note not found"));

api.MapPut("/{id:guid}", (Guid id, Note input) =>
{
    if (!notes.ContainsKey(id))
        return NotFound(id);
    notes[id] = input with { Id = id };
    return Results.NoContent();
});

api.MapDelete("/{id:guid}", (Guid id) => notes.TryRemove(id, out _) ? Results.NoContent() : NotFound(id));

app.Run();

// The README's example: wires JwtApiClient as a caller would, then runs each kind of call
// against the API at the address given as the first argument (the stand-in in stubs/ApiServer).
using GallaTor.Domain.Authentication.DTOs;
using GallaTor.Net.Http;
using GallaTor.Net.Http.Authentication.Jwt;
using GallaTor.Security;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

// Three arguments are needed: base address, login, password. Any fewer ends the run with exit code
// 1.
if (args.Length < 3)
{
    Console.WriteLine("usage: dotnet run --project example -- <base address> <login> <password>");
    return 1;
}

var services = new ServiceCollection();
services.AddLogging(logging => logging.AddSimpleConsole().SetMinimumLevel(LogLevel.Debug));
// The name "api" must match the HttpClientName set on the client below, or its calls have no base
// address.
services.AddHttpClient("api", client => client.BaseAddress = new Uri(args[0]));
services.RegisterJwtApiClient();
using var provider = services.BuildServiceProvider();

var client = provider.GetRequiredService<JwtApiClient>();
client.HttpClientName = "api";
// With this callback, problems are reported here and the call returns null instead of throwing.
void OnError(ApiError error) => Console.WriteLine($"onError: {error.Problem.Status} {error.Title} {error.Detail}");

Console.WriteLine($"server: {client.ServerInformation}");
string health = await client.CheckHealth();
// CheckHealth gives an empty string when healthy, otherwise a reason.
Console.WriteLine($"health: {(health.Length == 0 ? "healthy" : health)}");

var login = new RequestApiCall<LoginRequest>(HttpMethod.Post, "auth/login", 1, new LoginRequest(args[1], args[2]));
// A refused login has already reached OnError. The note calls below need the session, so stop
// here.
if (!await client.LogInAsync(login, OnError))
    return 1;
Console.WriteLine($"logged in, role: {client.GetClaim(new ClaimId("role"))}");

// The id in the body is not used on create. The Guid in the reply is the note's id.
var first = await client.RequestGuidAsync(new FullApiCall<Note, Guid>(HttpMethod.Post, "notes", 1, new Note(Guid.Empty, "Groceries", "Milk and bread")), OnError);
var second = await client.RequestGuidAsync(new FullApiCall<Note, Guid>(HttpMethod.Post, "notes", 1, new Note(Guid.Empty, "Work", "Send the report")), OnError);
Console.WriteLine($"created: {first.Data}, {second.Data}");

var all = await client.RequestManyAsync(new ResponseApiCall<Note>(HttpMethod.Get, "notes"), OnError);
Console.WriteLine($"list: {string.Join(", ", all.Data.Select(note => note.Title))}");

var read = await client.RequestSingleAsync(new ResponseApiCall<Note>(HttpMethod.Get, $"notes/{first.Data}"), OnError);
Console.WriteLine($"read: {read.Data}");

// The anonymous object is serialized as the body, hence object as the request type. Its Text
// property is the search text.
var search = new { Text = "report" };
var found = await client.RequestManyAsync(new FullApiCall<object, Note>(HttpMethod.Post, "notes/search", 1, search), OnError);
Console.WriteLine($"search 'report': {string.Join(", ", found.Data.Select(note => note.Title))}");
// find answers only the first matching note.
var firstFound = await client.RequestSingleAsync(new FullApiCall<object, Note>(HttpMethod.Post, "notes/find", 1, search), OnError);
Console.WriteLine($"find 'report': {firstFound.Data}");

// PUT answers with no body, so RequestEmptyAsync fits it.
await client.RequestEmptyAsync(new RequestApiCall<Note>(HttpMethod.Put, $"notes/{second.Data}", 1, new Note(second.Data, "Work", "Report sent")), OnError);
var title = await client.RequestStringAsync(new ResponseApiCall<string>(HttpMethod.Get, $"notes/{second.Data}/title"), OnError);
Console.WriteLine($"updated, title: {title.Data}");

var copy = await client.RequestGuidAsync(new ResponseApiCall<Guid>(HttpMethod.Post, $"notes/{second.Data}/copy"), OnError);
Console.WriteLine($"copied: {copy.Data}");

foreach (Guid id in new[] { first.Data, second.Data, copy.Data })
    await client.RequestEmptyAsync(new EmptyApiCall(HttpMethod.Delete, $"notes/{id}"), OnError);
Console.WriteLine("deleted all three");

// The note was deleted above, so this read ends in a 404 reported through OnError.
await client.RequestSingleAsync(new ResponseApiCall<Note>(HttpMethod.Get, $"notes/{first.Data}"), OnError);
return 0;

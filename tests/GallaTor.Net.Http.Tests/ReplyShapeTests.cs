using GallaTor.Domain.Authentication.DTOs;
using GallaTor.Net.Http.Authentication.Jwt;

namespace GallaTor.Net.Http.Tests;

/// <summary>
/// Each reply shape, once for a call without a body and once for a call with a JSON body.
/// </summary>
public class ReplyShapeTests(StandInApi api) : IClassFixture<StandInApi>
{
    /// <summary>
    /// Creates a note through a POST with a body. The server assigns the id and ignores Guid.Empty
    /// in the body.
    /// </summary>
    private static async Task<Guid> AddAsync(JwtApiClient client, string title, string text)
    {
        ApiGuidResponse created = await client.RequestGuidAsync(new FullApiCall<Note, Guid>(HttpMethod.Post, "notes", 1, new Note(Guid.Empty, title, text)));
        return created.Data;
    }

    [Fact]
    public async Task NoReply_UpdatesWithBody_AndDeletesWithout()
    {
        JwtApiClient client = await api.LoggedInClientAsync();
        Guid id = await AddAsync(client, "Before", "text");

        // PUT answers 204 with no body.
        await client.RequestEmptyAsync(new RequestApiCall<Note>(HttpMethod.Put, $"notes/{id}", 1, new Note(id, "After", "text")));
        ApiJsonResponse<Note> updated = await client.RequestSingleAsync(new ResponseApiCall<Note>(HttpMethod.Get, $"notes/{id}"));
        Assert.Equal("After", updated.Data.Title);

        await client.RequestEmptyAsync(new EmptyApiCall(HttpMethod.Delete, $"notes/{id}"));
        ApiError? error = null;
        // The delete is confirmed by the 404 on reading the note back.
        await client.RequestSingleAsync(new ResponseApiCall<Note>(HttpMethod.Get, $"notes/{id}"), e => error = e);
        Assert.Equal(404, error?.Problem.Status);
    }

    [Fact]
    public async Task Text_ReadsTitleWithoutBody_AndTokenWithBody()
    {
        JwtApiClient client = await api.LoggedInClientAsync();
        Guid id = await AddAsync(client, "Title of a note", "text");

        ApiStringResponse title = await client.RequestStringAsync(new ResponseApiCall<string>(HttpMethod.Get, $"notes/{id}/title"));
        // The login endpoint needs no session and answers the token as text, so it serves as a
        // text reply with a body.
        ApiStringResponse token = await client.RequestStringAsync(new FullApiCall<LoginRequest, string>(HttpMethod.Post, "auth/login", 1, new LoginRequest("bob", "bob-password")));

        Assert.Equal("Title of a note", title.Data);
        // A signed JWT has three dot-separated parts: header, payload, signature.
        Assert.Equal(3, token.Data.Split('.').Length);
    }

    [Fact]
    public async Task Guid_CreatesWithBody_AndCopiesWithout()
    {
        JwtApiClient client = await api.LoggedInClientAsync();
        Guid id = await AddAsync(client, "Original", "text");

        // The copy gets a new id but the same title and text.
        ApiGuidResponse copy = await client.RequestGuidAsync(new ResponseApiCall<Guid>(HttpMethod.Post, $"notes/{id}/copy"));

        Assert.NotEqual(Guid.Empty, id);
        Assert.NotEqual(id, copy.Data);
        ApiJsonResponse<Note> read = await client.RequestSingleAsync(new ResponseApiCall<Note>(HttpMethod.Get, $"notes/{copy.Data}"));
        Assert.Equal(new Note(copy.Data, "Original", "text"), read.Data);
    }

    [Fact]
    public async Task JsonObject_ReadsWithoutBody_AndFindsWithBody()
    {
        JwtApiClient client = await api.LoggedInClientAsync();
        // The fixture is shared by this class, so notes from other tests stay. A random word keeps
        // this search to this test's note.
        string word = Guid.NewGuid().ToString("N");
        Guid id = await AddAsync(client, "Found", $"contains {word}");

        ApiJsonResponse<Note> read = await client.RequestSingleAsync(new ResponseApiCall<Note>(HttpMethod.Get, $"notes/{id}"));
        // find returns the first match, and the unique word leaves only one.
        ApiJsonResponse<Note> found = await client.RequestSingleAsync(new FullApiCall<SearchRequest, Note>(HttpMethod.Post, "notes/find", 1, new SearchRequest(word)));

        Assert.Equal(new Note(id, "Found", $"contains {word}"), read.Data);
        Assert.Equal(read.Data, found.Data);
    }

    [Fact]
    public async Task JsonList_ListsWithoutBody_AndSearchesWithBody()
    {
        JwtApiClient client = await api.LoggedInClientAsync();
        string word = Guid.NewGuid().ToString("N");
        Guid match = await AddAsync(client, word, "text");
        Guid other = await AddAsync(client, "Other", "text");

        ApiJsonResponse<IReadOnlyCollection<Note>> all = await client.RequestManyAsync(new ResponseApiCall<Note>(HttpMethod.Get, "notes"));
        ApiJsonResponse<IReadOnlyCollection<Note>> found = await client.RequestManyAsync(new FullApiCall<SearchRequest, Note>(HttpMethod.Post, "notes/search", 1, new SearchRequest(word)));

        // The list also holds notes from other tests, so only membership is checked.
        Assert.Contains(all.Data, note => note.Id == match);
        Assert.Contains(all.Data, note => note.Id == other);
        // Only the note whose title holds the word matches. "Other" must not.
        Assert.Equal([match], found.Data.Select(note => note.Id));
    }
}

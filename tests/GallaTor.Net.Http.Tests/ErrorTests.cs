using GallaTor.Net.Http.Authentication.Jwt;
using GallaTor.Net.Http.Exceptions;

namespace GallaTor.Net.Http.Tests;

/// <summary>
/// How a failed call reaches the caller: onError, an exception, or a refusal before sending.
/// </summary>
public class ErrorTests(StandInApi api) : IClassFixture<StandInApi>
{
    /// <summary>
    /// A fresh random id matches no note, so the server answers 404.
    /// </summary>
    private static ResponseApiCall<Note> MissingNote() => new(HttpMethod.Get, $"notes/{Guid.NewGuid()}");

    [Fact]
    public async Task Problem_ReachesOnErrorWithItsResponse_AndTheCallReturnsNull()
    {
        JwtApiClient client = await api.LoggedInClientAsync();
        ApiError? error = null;

        // Given an onError, the problem goes to the callback and the call returns null.
        ApiJsonResponse<Note> response = await client.RequestSingleAsync(MissingNote(), e => error = e);

        Assert.Null(response);
        Assert.NotNull(error);
        Assert.Equal(404, error.Problem.Status);
        Assert.Equal("Note not found", error.Title);
        Assert.True(error.HasResponse);
    }

    [Fact]
    public async Task Problem_WithoutOnError_IsThrown()
    {
        JwtApiClient client = await api.LoggedInClientAsync();

        var ex = await Assert.ThrowsAsync<ProblemDetailsException>(() => client.RequestSingleAsync(MissingNote()));

        Assert.Equal(404, ex.Details.Status);
        Assert.Equal("Note not found", ex.Message);
    }

    [Fact]
    public async Task ValidationProblem_FillsErrors()
    {
        JwtApiClient client = await api.LoggedInClientAsync();
        ApiError? error = null;

        // A whitespace title fails the server's check, giving a 400 with a single error keyed
        // "Title".
        await client.RequestGuidAsync(new FullApiCall<Note, Guid>(HttpMethod.Post, "notes", 1, new Note(Guid.Empty, " ", "text")), e => error = e);

        Assert.Equal(400, error?.Problem.Status);
        Assert.Equal("Title", Assert.Single(error!.Errors).Code);
        Assert.Contains("Title", error.DetailledMessage);
    }

    [Fact]
    public async Task WrongMediaType_ReachesOnErrorWithoutResponse()
    {
        JwtApiClient client = await api.LoggedInClientAsync();
        ApiError? error = null;

        // notes answers with an application/json list, which a Guid call does not take. No
        // response is attached to the error.
        ApiGuidResponse response = await client.RequestGuidAsync(new ResponseApiCall<Guid>(HttpMethod.Get, "notes"), e => error = e);

        Assert.Null(response);
        Assert.False(error?.HasResponse);
        Assert.Contains("application/json", error!.Detail);
    }

    [Fact]
    public async Task UnreachableServer_ReachesOnError()
    {
        // Nothing listens on port 1 of the loopback, so the connection fails before any response.
        JwtApiClient client = StandInApi.CreateClient("http://127.0.0.1:1/");
        ApiError? error = null;

        ApiStringResponse response = await client.RequestStringAsync(new ResponseApiCall<string>(HttpMethod.Get, "healthz"), e => error = e);

        Assert.Null(response);
        Assert.False(error?.HasResponse);
    }

    [Fact]
    public async Task NullCall_IsRefused()
    {
        JwtApiClient client = api.CreateClient();

        // A null call throws even though an onError is given.
        await Assert.ThrowsAsync<ArgumentNullException>(() => client.RequestEmptyAsync((EmptyApiCall)null!, _ => { }));
    }

    /// <summary>
    /// A blank, absolute or scheme-relative endpoint would leave the base address. It throws
    /// ArgumentException rather than going to onError.
    /// </summary>
    [Theory]
    [InlineData(" ")]
    [InlineData("http://elsewhere.invalid/notes")]
    [InlineData("//elsewhere.invalid/notes")]
    public async Task EndpointLeavingTheBaseAddress_IsRefused(string endpoint)
    {
        JwtApiClient client = await api.LoggedInClientAsync();

        await Assert.ThrowsAsync<ArgumentException>(() => client.RequestManyAsync(new ResponseApiCall<Note>(HttpMethod.Get, endpoint), _ => { }));
    }
}

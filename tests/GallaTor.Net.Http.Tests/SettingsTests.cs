using GallaTor.Common;
using GallaTor.Net.Http.Authentication.Jwt;

namespace GallaTor.Net.Http.Tests;

/// <summary>
/// The health check, the named client's settings and the headers that a call carries.
/// </summary>
public class SettingsTests(StandInApi api) : IClassFixture<StandInApi>
{
    [Fact]
    public async Task CheckHealth_IsEmptyWhenHealthy()
    {
        // The name selects the registered HttpClient whose handler goes to the in-process server.
        var client = new ApiClient(api.CreateProvider()) { HttpClientName = StandInApi.ClientName };

        Assert.Equal(string.Empty, await client.CheckHealth());
    }

    [Fact]
    public async Task CheckHealth_GivesAReasonWhenTheServerIsClosed()
    {
        // Nothing is expected to listen on loopback port 1, so the connection fails.
        JwtApiClient client = StandInApi.CreateClient("http://127.0.0.1:1/");

        Assert.NotEmpty(await client.CheckHealth());
    }

    [Fact]
    public async Task CheckHealth_GivesAReasonWhenTheReplyIsEmpty()
    {
        JwtApiClient client = StandInApi.CreateClient(() => new EmptyTextHandler());

        Assert.NotEmpty(await client.CheckHealth());
    }

    [Fact]
    public void ServerInformation_ComesFromTheNamedClient()
    {
        JwtApiClient client = StandInApi.CreateClient("https://127.0.0.1:5443/api/");

        Assert.Equal(new ServerInformation("127.0.0.1", 5443, true), client.ServerInformation);
    }

    [Fact]
    public async Task CallHeaders_AndApiVersion_GoOutWithTheCall()
    {
        JwtApiClient client = await api.LoggedInClientAsync();
        var call = new FullApiCall<SearchRequest, Note>(HttpMethod.Post, "notes/search", 2, new SearchRequest("x"));
        call.HttpHeaders["X-Trace"] = "trace-1";

        await client.RequestManyAsync(call);

        // Sent also holds the login request and requests from other tests in this class, so the
        // path filter and Last pick this call.
        HttpRequestMessage sent = api.Sent.Last(request => request.RequestUri!.AbsolutePath == "/notes/search");
        // The version 2 given to the call goes out as the "api-version" header.
        Assert.Equal("2", Assert.Single(sent.Headers.GetValues("api-version")));
        Assert.Equal("trace-1", Assert.Single(sent.Headers.GetValues("X-Trace")));
    }

    /// <summary>
    /// Answers every request 200 with an empty text/plain body.
    /// </summary>
    private sealed class EmptyTextHandler : HttpMessageHandler
    {
        /// <summary>
        /// A new HttpResponseMessage defaults to status 200.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => Task.FromResult(new HttpResponseMessage { Content = new StringContent(string.Empty) });
    }
}

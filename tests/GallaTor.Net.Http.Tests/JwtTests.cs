using GallaTor.Net.Http.Authentication.Jwt;
using GallaTor.Security;
using Microsoft.Extensions.DependencyInjection;

namespace GallaTor.Net.Http.Tests;

/// <summary>
/// Logging in, the token on each call, its renewal and logging out.
/// </summary>
public class JwtTests(StandInApi api) : IClassFixture<StandInApi>
{
    private static readonly ClaimId Role = new("role");
    /// <summary>
    /// The server puts a new jti in every token, so a changed value shows a new token.
    /// </summary>
    private static readonly ClaimId TokenId = new("jti");

    private static ResponseApiCall<Note> ListNotes() => new(HttpMethod.Get, "notes");

    private static string? Authorization(HttpRequestMessage request)
        => request.Headers.Authorization?.ToString();

    [Fact]
    public async Task LogIn_KeepsTheTokenAndItsClaims_AndNoteCallsCarryIt()
    {
        JwtApiClient client = api.CreateClient();

        Assert.True(await client.LogInAsync(StandInApi.Login("alice", "alice-password"), null));
        ApiJsonResponse<IReadOnlyCollection<Note>> notes = await client.RequestManyAsync(ListNotes());

        Assert.True(client.IsLoggedIn);
        // Alice has two role claims. They come back joined with a comma.
        Assert.Equal("admin,user", client.GetClaim(Role));
        Assert.NotNull(notes.Data);
        Assert.StartsWith("Bearer ", Authorization(api.Sent.Last(request => request.RequestUri!.AbsolutePath == "/notes")));
    }

    [Fact]
    public async Task ClientResolvedAfterTheLogIn_ReadsTheSessionsClaims()
    {
        ServiceProvider provider = api.CreateProvider();
        // One client logs in and another is resolved later from the same provider. The session is
        // shared through the provider, not held by one instance.
        Assert.True(await StandInApi.Resolve(provider).LogInAsync(StandInApi.Login("alice", "alice-password"), null));

        JwtApiClient later = StandInApi.Resolve(provider);

        Assert.True(later.IsLoggedIn);
        Assert.Equal("admin,user", later.GetClaim(Role));
    }

    [Fact]
    public async Task AnonymousCall_GoesOutWithoutAuthorization()
    {
        JwtApiClient client = await api.LoggedInClientAsync();

        Assert.Equal(string.Empty, await client.CheckHealth());

        // The health check carries no Authorization header, even while logged in.
        Assert.Null(Authorization(api.Sent.Last(request => request.RequestUri!.AbsolutePath == "/healthz")));
    }

    [Fact]
    public async Task WrongPassword_ReturnsFalse_AndReportsUnauthorized()
    {
        JwtApiClient client = api.CreateClient();
        ApiError? error = null;

        Assert.False(await client.LogInAsync(StandInApi.Login("alice", "wrong"), e => error = e));

        Assert.False(client.IsLoggedIn);
        Assert.Equal(401, error?.Problem.Status);
    }

    [Fact]
    public async Task TokenInsideTheRenewalWindow_IsRenewedBeforeTheCall()
    {
        // One-minute tokens are inside the renewal window from the start, so every call renews
        // first.
        using var shortTokens = new StandInApi(tokenMinutes: 1);
        JwtApiClient client = await shortTokens.LoggedInClientAsync("bob", "bob-password");
        string? firstId = client.GetClaim(TokenId);
        var call = ListNotes();

        await client.RequestManyAsync(call);
        string? secondId = client.GetClaim(TokenId);
        // Each call renews again, so both requests carry different tokens.
        await client.RequestManyAsync(call);

        Assert.NotEqual(firstId, secondId);
        Assert.NotEqual(secondId, client.GetClaim(TokenId));
        HttpRequestMessage[] sent = shortTokens.Sent.Where(request => request.RequestUri!.AbsolutePath == "/notes").ToArray();
        Assert.Equal(2, sent.Length);
        Assert.NotEqual(Authorization(sent[0]), Authorization(sent[1]));
        // The renewed token replaces the header instead of adding a second one.
        Assert.Single(sent[1].Headers.GetValues("Authorization"));
    }

    [Fact]
    public async Task LogOut_DropsTheSession_AndLaterCallsAreUnauthorized()
    {
        JwtApiClient client = await api.LoggedInClientAsync();
        ApiError? error = null;

        // After LogOut no token is sent, so the server answers 401.
        client.LogOut();
        await client.RequestManyAsync(ListNotes(), e => error = e);

        Assert.False(client.IsLoggedIn);
        Assert.Null(client.GetClaim(Role));
        Assert.Equal(401, error?.Problem.Status);
    }
}

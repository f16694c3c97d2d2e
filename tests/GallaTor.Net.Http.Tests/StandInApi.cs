using GallaTor.Domain.Authentication.DTOs;
using GallaTor.Net.Http.Authentication.Jwt;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace GallaTor.Net.Http.Tests;

/// <summary>
/// Runs the stand-in API in-process and wires the library to it as a caller does: AddLogging,
/// a named HttpClient with a BaseAddress, RegisterJwtApiClient.
/// </summary>
public sealed class StandInApi : IDisposable
{
    public const string ClientName = "api";

    private readonly WebApplicationFactory<Program> _factory;

    public StandInApi() : this(60)
    {
    }

    internal StandInApi(int tokenMinutes)
    {
        _factory = new WebApplicationFactory<Program>()
            .WithWebHostBuilder(builder => builder.UseSetting("TokenMinutes", tokenMinutes.ToString()));
    }

    /// <summary>
    /// Every request sent through the clients of this API, as it went out.
    /// </summary>
    public List<HttpRequestMessage> Sent { get; } = [];

    public ServiceProvider CreateProvider()
        => Wire("http://localhost/", builder => builder
            .ConfigurePrimaryHttpMessageHandler(() => _factory.Server.CreateHandler())
            .AddHttpMessageHandler(() => new RecordingHandler(Sent)));

    public JwtApiClient CreateClient() => Resolve(CreateProvider());

    public async Task<JwtApiClient> LoggedInClientAsync(string login = "alice", string password = "alice-password")
    {
        JwtApiClient client = CreateClient();
        Assert.True(await client.LogInAsync(Login(login, password), null));
        return client;
    }

    public static RequestApiCall<LoginRequest> Login(string login, string password)
        => new(HttpMethod.Post, "auth/login", 1, new LoginRequest(login, password));

    /// <summary>
    /// A client whose requests go out on real sockets, to whatever the base address names.
    /// </summary>
    public static JwtApiClient CreateClient(string baseAddress) => Resolve(Wire(baseAddress, _ => { }));

    /// <summary>
    /// A client whose requests all get the reply that the given handler makes.
    /// </summary>
    public static JwtApiClient CreateClient(Func<HttpMessageHandler> answering)
        => Resolve(Wire("http://localhost/", builder => builder.ConfigurePrimaryHttpMessageHandler(answering)));

    public void Dispose() => _factory.Dispose();

    private static ServiceProvider Wire(string baseAddress, Action<IHttpClientBuilder> configure)
    {
        var services = new ServiceCollection();
        services.AddLogging();
        configure(services.AddHttpClient(ClientName, client => client.BaseAddress = new Uri(baseAddress)));
        services.RegisterJwtApiClient();
        return services.BuildServiceProvider();
    }

    public static JwtApiClient Resolve(IServiceProvider provider)
    {
        var client = provider.GetRequiredService<JwtApiClient>();
        client.HttpClientName = ClientName;
        return client;
    }
}

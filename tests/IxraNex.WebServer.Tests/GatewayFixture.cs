using IxraNex.WebServer;
using IxraNexGateway;
using Microsoft.AspNetCore.Builder;
using Xunit;

// Some tests point GoConfig's domain, which the whole process shares, at another gateway for a while.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxraNex.WebServer.Tests;

/// <summary>
/// Starts the stand-in gateway on a free loopback port and points the library's domain at it.
/// </summary>
public sealed class GatewayFixture : IAsyncLifetime
{
    public const string Token = "test-token";

    private WebApplication app;

    public async Task InitializeAsync()
    {
        app = Gateway.Create(new[] { "--urls", "http://127.0.0.1:0" });
        await app.StartAsync();
        GoConfig.cnDomain = app.Urls.First() + Gateway.PathBase + "/{0}";
        AIAudioToTextProcess.InitArea(true);
    }

    public async Task DisposeAsync()
    {
        await app.DisposeAsync();
    }
}

[CollectionDefinition("gateway")]
public class GatewayCollection : ICollectionFixture<GatewayFixture>
{
}

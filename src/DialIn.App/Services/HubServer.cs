using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace DialIn.App.Services;

/// <summary>
/// Hosts DialInHub at "/hub" on a Kestrel server.
/// </summary>
public static class HubServer
{
    public static async Task<WebApplication> StartAsync(string url)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(url);
        builder.Services.AddSignalR();

        var app = builder.Build();
        app.MapHub<DialInHub>("/hub");
        await app.StartAsync();
        return app;
    }
}

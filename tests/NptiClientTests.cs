/*
 * Tests NptiClient with a request type carrying two URLs and a POST attribute, and a bare request
 * with neither. One test checks URL choice by ASPNETCORE_ENVIRONMENT. The other runs a local
 * HttpListener that echoes the posted body, so the returned bag is exactly what was sent.
 */
using Microsoft.Extensions.Logging.Abstractions;
using System.Net;

namespace Moonlit.Npti.Tests;

public class NptiClientTests
{
    /// <summary>
    /// The test expects the URL without a profile when the environment is Production.
    /// </summary>
    [NptiUrl("http://host/"), NptiUrl("http://test/", Profile = "Test"), NptiHttpPost]
    class PayRequest : NptiObject
    {
        public string Order { get; set; }
        public decimal Amount { get; set; }
    }

    class BareRequest : NptiObject { }

    private readonly NptiClient _client = new(NullLogger<NptiClient>.Instance);
    private readonly PayRequest _request = new() { Order = "A 1", Amount = 12.5m };

    [Fact]
    public void GetUrlTakesTheEnvironmentsUrl()
    {
        // The mixed case checks that the profile match ignores case.
        Environment.SetEnvironmentVariable("ASPNETCORE_ENVIRONMENT", "tEST");
        // Ordinal key order puts Amount first; the space in the value becomes %20.
        Assert.Equal("http://test/?Amount=12.5&Order=A%201", _client.GetUrl(_request));
        Environment.SetEnvironmentVariable("ASPNETCORE_ENVIRONMENT", "Production");
        Assert.Equal("http://host/?Amount=12.5&Order=A%201", _client.GetUrl(_request));
        Assert.Throws<NotSupportedException>(() => _client.GetUrl(new BareRequest()));
    }

    [Fact]
    public async Task PostAsyncSendsTheSignedBag()
    {
        var url = "http://127.0.0.1:5057/";
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // The post starts before the listener waits, so GetContextAsync receives it.
        var answer = _client.PostAsync(_request, new NptiBagSign("key"), url);
        var context = await listener.GetContextAsync();
        // Echoes the request body back as the response body.
        await context.Request.InputStream.CopyToAsync(context.Response.OutputStream);
        context.Response.Close();
        Assert.Equal("""{"Amount":"12.5","Order":"A 1","sign":"B5B21772D781E938D93773FE36288347A1EE44EB7A33A65E1B79D464C67C0652"}""", (await answer).GetJson());
        // A request type with no attributes is expected to fail with NotSupportedException, even
        // with a null sign.
        await Assert.ThrowsAsync<NotSupportedException>(() => _client.PostAsync(new BareRequest(), null, url));
    }
}

using Microsoft.Extensions.Logging.Abstractions;

namespace Moonlit.Npti.Tests
{
    public class GetUrlTests
    {
        [NptiUrl("http://host/pay")]
        [NptiUrl("http://test/pay", Profile = "Test")]
        class PayRequest : NptiObject
        {
            public string Order { get; set; }
            public decimal Amount { get; set; }
        }

        class NoUrlRequest : NptiObject
        {
        }

        [Fact]
        public void GetUrlTakesTheEnvironmentsUrl()
        {
            var client = new NptiClient(NullLogger<NptiClient>.Instance);
            var request = new PayRequest { Order = "a b", Amount = 1.5m };
            Environment.SetEnvironmentVariable("ASPNETCORE_ENVIRONMENT", "tEST");
            Assert.Equal("http://test/pay?Amount=1.5&Order=a%20b", client.GetUrl(request));
            Environment.SetEnvironmentVariable("ASPNETCORE_ENVIRONMENT", "Production");
            Assert.Equal("http://host/pay?Amount=1.5&Order=a%20b", client.GetUrl(request));
            Assert.Throws<NotSupportedException>(() => client.GetUrl(new NoUrlRequest()));
        }
    }
}

/*
 * Script that builds a pay request from three command-line arguments, prints the URL the client
 * builds for it, then posts it signed with the third argument as key.
 */
#:project ../src/Moonlit.Npti.csproj
#:property PublishAot=false
using Microsoft.Extensions.Logging.Abstractions;
using Moonlit.Npti;

var client = new NptiClient(NullLogger<NptiClient>.Instance);
var request = new PayRequest { Order = args[0], Amount = args[1] };
Console.WriteLine(client.GetUrl(request));
Console.WriteLine((await client.PostAsync(request, new NptiBagSign(args[2]))).GetJson());

/// <summary>
/// The URL and POST attributes give the client its target and transport.
/// </summary>
[NptiUrl("http://localhost:5050/pay")]
[NptiHttpPost]
class PayRequest : NptiObject
{
    public string Order { get; set; }
    public string Amount { get; set; }
}

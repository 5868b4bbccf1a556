/*
 * Turns request objects into sorted string bags, signs them and sends them over HTTP.
 * NptiObject.GetBag reads public property values into an NptiBag, whose ordinal key order fixes
 * both the signed text and the query-string order. Sign then adds an HMAC entry to the same bag.
 * Class attributes supply the target URL, optionally per profile, and a POST transport that sends
 * the bag as JSON and reads a bag back.
 */
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Moonlit.Npti
{
    public abstract class NptiObject
    {
        /// <summary>
        /// Properties whose value is null are left out; the rest are formatted with the invariant
        /// culture, so 12.5m becomes "12.5" whatever the current culture is. GetProperties also
        /// returns public static properties.
        /// </summary>
        public NptiBag GetBag()
        {
            var bag = new NptiBag();
            foreach (var property in GetType().GetProperties())
            {
                var value = property.GetValue(this);
                if (value != null)
                {
                    bag[property.Name] = FormattableString.Invariant($"{value}");
                }
            }
            return bag;
        }
    }

    public class NptiBag : SortedDictionary<string, string>
    {
        /// <summary>
        /// The ordinal comparer sorts uppercase before lowercase, so keys come out as Amount,
        /// Order, then sign.
        /// </summary>
        public NptiBag() : base(StringComparer.Ordinal) { }

        public string GetJson() { return JsonSerializer.Serialize(this); }

        /// <summary>
        /// Joins the entries as key=value pairs with '&amp;' and no URL escaping, hashes that text
        /// with HMAC-SHA256 keyed by the UTF-8 bytes of the key, and stores uppercase hex under
        /// "sign". A "sign" entry already in the bag is part of the signed text. The bag is changed
        /// in place and returned.
        /// </summary>
        public NptiBag Sign(NptiBagSign sign)
        {
            var data = string.Join("&", this.Select(x => x.Key + "=" + x.Value));
            this["sign"] = Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(sign.Key), Encoding.UTF8.GetBytes(data)));
            return this;
        }
    }

    public class NptiBagSign
    {
        public NptiBagSign(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }

    public interface INptiUrl
    {
        string Profile { get; }
        string GetUrl(NptiBag bag);
    }

    public interface INptiPostClient
    {
        Task<NptiBag> PostAsync(NptiClientPostContext context);
    }

    public class NptiClientPostContext
    {
        public string Url { get; set; }
        public NptiBag Bag { get; set; }
        public ILogger Logger { get; set; }
    }

    /// <summary>
    /// AllowMultiple lets one class carry several URLs, told apart by Profile.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class NptiUrlAttribute : Attribute, INptiUrl
    {
        private readonly string _url;

        public NptiUrlAttribute(string url)
        {
            _url = url;
        }

        public string Profile { get; set; }

        public string GetUrl(NptiBag bag)
        {
            // Only values are escaped, keys are not; an empty bag still yields a trailing '?'.
            return _url + "?" + string.Join("&", bag.Select(x => x.Key + "=" + Uri.EscapeDataString(x.Value)));
        }
    }

    public class NptiHttpPostAttribute : Attribute, INptiPostClient
    {
        /// <summary>
        /// One client shared by every instance of this attribute.
        /// </summary>
        private static readonly HttpClient _http = new();

        public async Task<NptiBag> PostAsync(NptiClientPostContext context)
        {
            var response = await _http.PostAsync(context.Url, new StringContent(context.Bag.GetJson(), Encoding.UTF8, "application/json"));
            // A non-success status throws HttpRequestException; the reply body must be a JSON
            // object of string values.
            return await response.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<NptiBag>();
        }
    }
}

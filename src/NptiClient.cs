/*
 * Sends request objects to remote endpoints chosen by attributes on each request's runtime type. A
 * request becomes a bag, and an endpoint attribute builds the URL from that bag, picked by the
 * current environment profile. GetUrl stops there, while PostAsync also signs the bag and hands it
 * to a post-client attribute, returning the response bag. Request and response data are logged
 * only when debug logging is enabled.
 */
using Microsoft.Extensions.Logging;
using Moonlit.Logging;
using Moonlit.Npti;
using Moonlit.Utility;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Moonlit.Npti
{
    [Log("npti")]
    public class NptiClient
    {


        private readonly ILogger _logger;

        public NptiClient(ILogger<NptiClient> logger)
        {
            _logger = logger;
        }
        /// <summary>
        /// Reads the hosting environment name, which the endpoint lookup compares against each
        /// attribute's Profile.
        /// </summary>
        string GetCurrentProfile() { return Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT"); }

        public string GetUrl<TRequest>(TRequest request) where TRequest : NptiObject
        {
            var req = request.GetBag();

            if (_logger.IsEnabled(LogLevel.Debug))
            {
                _logger.LogDebug($"post npti to with data: {req.GetJson()}");
            }

            var url = GetNptiUrl<TRequest>(request).GetUrl(req);

            if (_logger.IsEnabled(LogLevel.Debug))
            {
                _logger.LogDebug($"retrive url : {url}");
            }
            return url;
        }

        INptiUrl GetNptiUrl<TRequest>(NptiObject request)
        {
            var attrs = request.GetType().GetCustomAttributes()
                .OfType<INptiUrl>().ToList();

            // Takes the first attribute whose Profile matches the environment name ignoring case,
            // and otherwise the first with an empty profile. For example, with environment Staging
            // and profiles Production and empty, the empty one is used. If neither exists, the
            // call fails below.
            var urlOption = attrs.FirstOrDefault(x => StringUtility.EqualsIgnoreCase(GetCurrentProfile(), x.Profile, true))
                ?? attrs.FirstOrDefault(x => string.IsNullOrEmpty(x.Profile));

            if (urlOption == null)
            {
                throw new NotSupportedException(typeof(TRequest).FullName + " has no INptiUrl  Attributes");
            }

            return urlOption;
        }

        public async Task<NptiBag> PostAsync<TRequest>(TRequest request, NptiBagSign sign, string url = null) where TRequest : NptiObject
        {
            var req = request.GetBag();


            if (_logger.IsEnabled(LogLevel.Debug))
            {
                _logger.LogDebug($"post npti to with data: {req.GetJson()}");
            }

            // A URL given by the caller skips the attribute lookup, so a type with no endpoint
            // attribute can still be posted.
            url = url ?? GetNptiUrl<TRequest>(request).GetUrl(req);

            var nptiClient = GetNptiPostClient<TRequest>(request);


            // The URL was built from the unsigned bag, and signing happens only here, in the
            // context sent to the post client.
            var res = await nptiClient.PostAsync(new NptiClientPostContext { Url = url, Bag = req.Sign(sign), Logger = _logger });

            if (_logger.IsEnabled(LogLevel.Debug))
            {
                _logger.LogDebug($"retrive npti to with data: {res.GetJson()}");
            }

            return res;
        }

        INptiPostClient GetNptiPostClient<TRequest>(NptiObject request)
        {
            // Unlike the endpoint lookup, no profile is checked here: the first post-client
            // attribute on the runtime type is used.
            var postClient =
                request.GetType().GetCustomAttributes()
                .OfType<INptiPostClient>()
                .FirstOrDefault();

            if (postClient == null)
            {
                throw new NotSupportedException(typeof(TRequest).FullName + " has no " + nameof(INptiPostClient) + "  Attributes");
            }
            return postClient;
        }
    }
}

using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MeldeVio.Helpers
{
    public static class Code
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Fills the given settings from the feed at its FeedUrl (JSON named as the settings'
        /// properties) and returns them. When the feed can't be had or read they stay unchanged.
        /// </summary>
        public static async Task<Settings> Refresh_Data(Settings settings)
        {
            try
            {
                var feed = JObject.Parse(await client.GetStringAsync(settings.FeedUrl));
                // Replace, so the feed's lists and forecast items take the place of the old ones.
                JsonSerializer.Create(new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace })
                    .Populate(feed.CreateReader(), settings);
            }
            catch (Exception)
            {
                // No server, no answer in time or no JSON object: the settings stay as they were.
            }
            return settings;
        }
    }
}

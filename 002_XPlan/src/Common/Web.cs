using System.Net.Http;

namespace Common.Net
{
    public static class Web
    {
        private static HttpClient client = new HttpClient();

        /// <summary>
        /// The body of an HTTP GET of the url.
        /// </summary>
        public static string GetString(string url)
        {
            return client.GetStringAsync(url).GetAwaiter().GetResult();
        }
    }
}

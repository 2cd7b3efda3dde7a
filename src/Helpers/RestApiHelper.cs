/*
 * Downloads a URL's body into an in-memory stream using a fresh HttpClient, and returns null
 * instead of throwing when anything fails.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace phoneApp.Helpers
{
    public static class RestApiHelper
    {
        public static async Task<MemoryStream> DownloadFileAsync(string url)
        {
            try
            {
                var stream = new MemoryStream();
                using (HttpClient httpClient = new HttpClient())
                {
                    var urlStream = await httpClient.GetStreamAsync(new Uri(url));
                    if (urlStream != null)
                    {
                        await urlStream.CopyToAsync(stream);
                    }
                }
                // The copy leaves the stream's position at its end, so a caller must seek back to
                // zero before reading it.
                return stream;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

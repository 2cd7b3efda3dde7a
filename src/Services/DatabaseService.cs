/*
 * Static HTTP gateway to the back-end REST API. Callers must set URI, UserName, Password and, if
 * needed, port before the first request. Each request method first gets a token from GetToken,
 * which authenticates with Basic credentials and caches the token for three hours in static
 * fields. It then builds a new client whose base address is URI plus a slash with the port forced
 * to port, adds a JSON Accept header and the Token header, and sends to "api/" plus the route name
 * with the parameters URL-encoded into the query string. The raw response is returned unread for
 * callers to deserialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using ModernHttpClient;
using Newtonsoft.Json;

namespace phoneApp.Services
{
    public static class DatabaseService
    {
        /// <summary>
        /// The cached token and its expiry are shared by every request method. tokenExpire starts
        /// at the time the class is initialized, so by the first call it has normally passed and
        /// authentication runs.
        /// </summary>
        private static string token = "";
        /// <summary>
        /// Only GetToken uses this field. The request methods declare their own local client.
        /// </summary>
        private static HttpClient client;
        private static DateTime tokenExpire = DateTime.Now;

        public static string URI = "";
        public static string UserName = "";
        public static string Password = "";
        private static readonly string forwardSlash = "/";

        /// <summary>
        /// This value overrides any port written in URI, because each method assigns it to the
        /// UriBuilder after URI is parsed.
        /// </summary>
        public static int port = 4443;

        public static async Task<HttpResponseMessage> Get(string table, Dictionary<string, string> parameters)
        {
            token = await GetToken();
            HttpClient client = new HttpClient(new NativeMessageHandler());
            // GET and POST requests allow 60 seconds. PUT, DELETE and token requests allow 30.
            client.Timeout = new TimeSpan(0, 0, 60);
            UriBuilder uri = new UriBuilder(URI + forwardSlash);
            uri.Port = port;

            client.BaseAddress = uri.Uri;

            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("Token", token);
            string uriString = "api/" + table;
            // Builds the query string. For {custNum: "12 3", x: "a&b"} the result is
            // api/Table?custNum=12+3&x=a%26b. Keys are not encoded, and a null value adds only
            // "key=".
            if (parameters.Count > 0)
            {
                uriString += "?";
                int counter = 0;
                foreach (string key in parameters.Keys)
                {
                    if (counter > 0)
                    {
                        uriString += "&";
                    }
                    uriString += key + "=" + WebUtility.UrlEncode(parameters[key]);
                    counter++;
                }
            }

            // The response is returned whatever its status. Exceptions such as a timeout propagate
            // to the caller.
            HttpResponseMessage resp = await client.GetAsync(uriString);

            return resp;
        }

        /// <summary>
        /// JSON object post
        /// </summary>
        /// <param name="table">table name</param>
        /// <param name="o">object</param>
        /// <returns>status code</returns>
        public static async Task<HttpResponseMessage> Post(string table, object o)
        {
            token = await GetToken();
            HttpClient client = new HttpClient(new NativeMessageHandler());
            client.Timeout = new TimeSpan(0, 0, 60);
            UriBuilder uri = new UriBuilder(URI + forwardSlash);
            uri.Port = port;

            client.BaseAddress = uri.Uri;

            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("Token", token);
            string uriString = "api/" + table;

            // The whole object is serialized with Json.NET and sent as a UTF-8 JSON body. This
            // overload adds no query string.
            string json = JsonConvert.SerializeObject(o);
            ByteArrayContent byteContent = new ByteArrayContent(Encoding.UTF8.GetBytes(json));
            byteContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            return await client.PostAsync(uriString, byteContent);

        }

        /// <summary>
        /// Combines both styles: the parameters go into the query string and o goes into the JSON
        /// body.
        /// </summary>
        public static async Task<HttpResponseMessage> Post(string table, Dictionary<string, string> parameters, object o)
        {
            token = await GetToken();
            HttpClient client = new HttpClient(new NativeMessageHandler());
            client.Timeout = new TimeSpan(0, 0, 60);
            UriBuilder uri = new UriBuilder(URI + forwardSlash);
            uri.Port = port;

            client.BaseAddress = uri.Uri;

            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("Token", token);
            string uriString = "api/" + table;
            if (parameters.Count > 0)
            {
                uriString += "?";
                int counter = 0;
                foreach (string key in parameters.Keys)
                {
                    if (counter > 0)
                    {
                        uriString += "&";
                    }
                    uriString += key + "=" + WebUtility.UrlEncode(parameters[key]);
                    counter++;
                }
            }

            string json = JsonConvert.SerializeObject(o);
            ByteArrayContent byteContent = new ByteArrayContent(Encoding.UTF8.GetBytes(json));
            byteContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            return await client.PostAsync(uriString, byteContent);
        }

        public static async Task<HttpResponseMessage> Post(string table, Dictionary<string, string> parameters)
        {
            token = await GetToken();
            HttpClient client = new HttpClient(new NativeMessageHandler());
            client.Timeout = new TimeSpan(0, 0, 60);
            UriBuilder uri = new UriBuilder(URI + forwardSlash);
            uri.Port = port;

            client.BaseAddress = uri.Uri;

            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("Token", token);
            string uriString = "api/" + table;
            if (parameters.Count > 0)
            {
                uriString += "?";
                int counter = 0;
                foreach (string key in parameters.Keys)
                {
                    if (counter > 0)
                    {
                        uriString += "&";
                    }
                    uriString += key + "=" + WebUtility.UrlEncode(parameters[key]);
                    counter++;
                }
            }

            // Sends a POST with no body, so every value travels in the query string.
            return await client.PostAsync(uriString, null);
        }

        public static async Task<HttpResponseMessage> Delete(string table, Dictionary<string, string> parameters)
        {
            token = await GetToken();
            HttpClient client = new HttpClient(new NativeMessageHandler());
            client.Timeout = new TimeSpan(0, 0, 30);
            UriBuilder uri = new UriBuilder(URI + forwardSlash);
            uri.Port = port;

            client.BaseAddress = uri.Uri;

            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("Token", token);
            string uriString = "api/" + table;
            if (parameters.Count > 0)
            {
                uriString += "?";
                int counter = 0;
                foreach (string key in parameters.Keys)
                {
                    if (counter > 0)
                    {
                        uriString += "&";
                    }
                    uriString += key + "=" + WebUtility.UrlEncode(parameters[key]);
                    counter++;
                }
            }

            return await client.DeleteAsync(uriString);
        }

        public static async Task<HttpResponseMessage> Put(string table, Dictionary<string, string> parameters)
        {
            token = await GetToken();
            HttpClient client = new HttpClient(new NativeMessageHandler());
            client.Timeout = new TimeSpan(0, 0, 30);
            UriBuilder uri = new UriBuilder(URI + forwardSlash);
            uri.Port = port;

            client.BaseAddress = uri.Uri;

            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("Token", token);
            string uriString = "api/" + table;
            if (parameters.Count > 0)
            {
                uriString += "?";
                int counter = 0;
                foreach (string key in parameters.Keys)
                {
                    if (counter > 0)
                    {
                        uriString += "&";
                    }
                    uriString += key + "=" + WebUtility.UrlEncode(parameters[key]);
                    counter++;
                }
            }
            // Like the query-only POST, the PUT sends no body.
            return await client.PutAsync(uriString, null);
        }

        /// <summary>
        /// Returns the cached token while it is unexpired. Otherwise it posts to api/Authenticate
        /// with Basic credentials, built as UserName:Password in UTF-8 Base64, and takes the first
        /// Token response header.
        /// </summary>
        public static async Task<string> GetToken()
        {
            if (tokenExpire < DateTime.Now)
            {
                client = new HttpClient(new NativeMessageHandler());
                UriBuilder uri = new UriBuilder(URI + forwardSlash);
                uri.Port = port;
                client.BaseAddress = uri.Uri;
                client.Timeout = new TimeSpan(0, 0, 30);
                String userPassword = string.Format("{0}:{1}", UserName, Password);
                var encodedUserPassword = Convert.ToBase64String(Encoding.UTF8.GetBytes(userPassword));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", encodedUserPassword);

                HttpResponseMessage response = await client.PostAsync("api/Authenticate", null);
                // GetValues throws if the response has no Token header. That exception surfaces
                // through whichever request method called GetToken, and the expiry stays
                // unchanged, so the next call tries again.
                token = response.Headers.GetValues("Token").ElementAt(0);
                // The three-hour window counts from the device clock at the moment the token
                // arrives, not from anything the server returns.
                tokenExpire = DateTime.Now.AddHours(3);
            }
            return token;
        }

        /// <summary>
        /// Queries the public store lookup service by bundle identifier, without a token and
        /// without the configured base address. Reading the version out of the body is left to the
        /// caller.
        /// </summary>
        public static async Task<HttpResponseMessage> GetAppleVersion()
        {
            //lookup to apple store to get version of ignite phone app
            HttpClient client = new HttpClient(new NativeMessageHandler());
            client.Timeout = new TimeSpan(0, 0, 30);
            return await client.GetAsync("http://itunes.apple.com/lookup?bundleId=com.velrivio.app");
        }
    }
}

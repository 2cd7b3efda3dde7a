// Stand-in for ModernHttpClient, which is not served here: the platform's own HTTP handler.
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}

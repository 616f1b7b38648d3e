/*
 * Contract for obtaining an HttpClientHandler through GetInsecureHandler.
 */
using System.Net.Http;

namespace LanvoLixApp.Security
{
    public interface IDebugHttpHandler
    {
        HttpClientHandler GetInsecureHandler();
    }
}

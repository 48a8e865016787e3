using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using LANLERA;
using Xunit;

namespace LANLERA.Tests
{
    /// <summary>
    /// Start: CheckNewVersion asks the server through WebClientWithTimeout, so a server that
    /// never answers must not hold up the start.
    /// </summary>
    public class VersionCheckTests
    {
        // The Timeout only guards the run: without the client's own timeout the request would
        // wait for the framework's default of 100 seconds.
        [Fact(Timeout = 30000)]
        public async Task SilentServerEndsTheRequestWithTimeout()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                Task<TcpClient> accepted = listener.AcceptTcpClientAsync();
                string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/check_new_version.php?version=1.0.0.0";

                WebClient httpClient = new WebClientWithTimeout();
                // No proxy, so the request reaches the listener on this machine.
                httpClient.Proxy = null;
                WebException e = await Assert.ThrowsAsync<WebException>(() => Task.Run(() => httpClient.OpenRead(url)));

                Assert.Equal(WebExceptionStatus.Timeout, e.Status);
                (await accepted).Close();
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}

/*
 * Checks GetMagicUrl against a local HTTP listener on a free port. The answered body comes back
 * trimmed, and once the listener is disposed the same request fails and gives null.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using PRIDALIN.WD;
using Xunit;

namespace Tests
{
    public class SSOTests
    {
        [Fact]
        public void GetMagicUrlReturnsTheAnsweredAddressOrNullWhenTheRequestFails()
        {
            // Port 0 lets the system pick a free port, which is read and then released so
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/sso/";
            probe.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                Task.Run(() =>
                {
                    var context = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes("  https://login.app.example/magic?token=abc\r\n");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });

                Assert.Equal("https://login.app.example/magic?token=abc", SSO.GetMagicUrl(url));
            }

            Assert.Null(SSO.GetMagicUrl(url));
        }
    }
}

using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using FlexiDesktop.Utils;
using Xunit;

namespace FlexiDesktop.Tests
{
    public class ChatTests
    {
        private static string Answer(HttpListenerContext context, string json)
        {
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            return body;
        }

        [Fact]
        public void ChatSignsInAndSendsItsTokenWithTheChannelList()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/api/v1/");
            listener.Start();
            string loginRequest = null, loginBody = null, listRequest = null, listToken = null;
            Task server = Task.Run(() =>
            {
                HttpListenerContext login = listener.GetContext();
                loginRequest = login.Request.HttpMethod + " " + login.Request.Url.AbsolutePath;
                loginBody = Answer(login, "{\"data\":{\"authToken\":\"T1\",\"userId\":\"U1\"}}");
                HttpListenerContext list = listener.GetContext();
                listRequest = list.Request.HttpMethod + " " + list.Request.Url.AbsolutePath;
                listToken = list.Request.Headers["X-User-Id"] + "/" + list.Request.Headers["X-Auth-Token"];
                Answer(list, "{\"channels\":[{\"_id\":\"c1\",\"name\":\"general\"}]}");
            });

            // ChatForm makes it from the MESSAGING_URL setting and signs in with the session's user.
            RocketChat chat = new RocketChat("http://localhost:" + port + "/api/v1", "");
            chat.Login("bob", "pw");
            JsonArray channels = chat.getChannel();
            server.Wait();
            listener.Stop();

            Assert.Equal("POST /api/v1/login", loginRequest);
            Assert.Equal("bob", JsonNode.Parse(loginBody)["user"].ToString());
            Assert.Equal("GET /api/v1/channels.list", listRequest);
            Assert.Equal("U1/T1", listToken);
            Assert.Equal("general", channels[0]["name"].ToString());
        }
    }
}

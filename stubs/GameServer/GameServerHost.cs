// Stand-in for the game's own server: listens on loopback and answers the game's messages from GameServerState.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using PlayFab.Service;

namespace GameServer
{
    public static class GameServerHost
    {
        static readonly object Sync = new object();
        static HttpListener _listener;
        static Uri _address;

        /// <summary>
        /// The state of the one server of this process.
        /// </summary>
        public static GameServerState State { get; } = new GameServerState();

        /// <summary>
        /// Loads the state of this server and of PlayFab from the folder, where both save it from
        /// then on, starts listening on loopback at the port, any free one for 0, and returns the
        /// address to point the game at. Once started, the running server's address is returned.
        /// </summary>
        public static Uri Start(string folder, int port = 0)
        {
            lock (Sync)
            {
                if (_address == null)
                {
                    Directory.CreateDirectory(folder);
                    PlayFabService.Instance.Open(folder);
                    State.Open(folder);
                    if (port == 0)
                    {
                        var probe = new TcpListener(IPAddress.Loopback, 0);
                        probe.Start();
                        port = ((IPEndPoint)probe.LocalEndpoint).Port;
                        probe.Stop();
                    }
                    var address = new Uri("http://" + IPAddress.Loopback + ":" + port + "/");
                    _listener = new HttpListener();
                    _listener.Prefixes.Add(address.ToString());
                    _listener.Start();
                    _address = address;
                    Task.Run(ListenAsync);
                }
                return _address;
            }
        }

        static async Task ListenAsync()
        {
            while (true)
            {
                var context = await _listener.GetContextAsync();
                _ = Task.Run(() => Answer(context));
            }
        }

        /// <summary>
        /// A request that is not a known message gets 404; one whose sender is unknown or whose
        /// signature does not match gets 401.
        /// </summary>
        static void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = new MemoryStream();
                context.Request.InputStream.CopyTo(request);
                request.Position = 0;
                var reply = State.Answer(context.Request.Url.AbsolutePath.Trim('/'), request);
                response.ContentType = "application/octet-stream";
                response.OutputStream.Write(reply, 0, reply.Length);
            }
            catch (Exception x) when (x is UnauthorizedAccessException || x is CryptographicException)
            {
                response.StatusCode = (int)HttpStatusCode.Unauthorized;
            }
            catch (NotSupportedException)
            {
                response.StatusCode = (int)HttpStatusCode.NotFound;
            }
            catch (Exception)
            {
                response.StatusCode = (int)HttpStatusCode.BadRequest;
            }
            response.Close();
        }
    }
}

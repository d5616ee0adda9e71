// Stand-in for SocketLite's TcpSocketClient: a real TCP client over System.Net.Sockets.
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SocketLite.Services
{
    /// <summary>
    /// Wraps one TcpClient, and both streams are the same network stream.
    /// </summary>
    public class TcpSocketClient
    {
        private TcpClient _client;

        public Stream ReadStream { get; private set; }

        public Stream WriteStream { get; private set; }

        public async Task ConnectAsync(string address, string port)
        {
            _client = new TcpClient();
            await _client.ConnectAsync(address, int.Parse(port));
            ReadStream = WriteStream = _client.GetStream();
        }

        public void Disconnect()
        {
            _client?.Close();
            _client = null;
        }
    }
}

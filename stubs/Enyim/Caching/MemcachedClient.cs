// Stand-in for the Enyim.Caching memcached client, which no NuGet registry here serves: it speaks
// memcached's text protocol over one TCP connection and stores values as JSON.
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace Enyim.Caching
{
    public class MemcachedClient : IMemcachedClient
    {
        private readonly object syncRoot = new object();
        private readonly NetworkStream stream;
        private readonly StreamReader reader;

        public MemcachedClient(string host, int port)
        {
            stream = new TcpClient(host, port).GetStream();
            reader = new StreamReader(stream, Encoding.UTF8);
        }

        public bool Set(string key, object value, int seconds)
        {
            return Store("set", key, value, seconds);
        }

        public bool Add(string key, object value, int seconds)
        {
            return Store("add", key, value, seconds);
        }

        public bool Remove(string key)
        {
            return Send($"delete {key}\r\n", null) == "DELETED";
        }

        private bool Store(string command, string key, object value, int seconds)
        {
            var data = JsonSerializer.SerializeToUtf8Bytes(value, value?.GetType() ?? typeof(object));
            return Send($"{command} {key} 0 {seconds} {data.Length}\r\n", data) == "STORED";
        }

        /// <summary>
        /// Sends one command, and the data block after it when given, and returns the server's reply
        /// line.
        /// </summary>
        private string Send(string command, byte[] data)
        {
            lock (syncRoot)
            {
                stream.Write(Encoding.UTF8.GetBytes(command));
                if (data != null)
                {
                    stream.Write(data);
                    stream.Write("\r\n"u8);
                }
                return reader.ReadLine();
            }
        }
    }
}

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DalveVan.UI.Common;
using DalveVan.UI.Common.Api;
using DalveVan.UI.Common.Helpers;
using DalveVan.UI.Common.Utils;
using MusicTerminalServer;
using Xunit;

namespace DalveVan.UI.Tests
{
    /// <summary>
    /// The tests share the program's static state, so they run in one collection, one at a time.
    /// </summary>
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// Starts the stand-in server on a free 127.0.0.1 port over a temporary music folder, points the program
    /// at it and binds a terminal.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string ActivationCode = "CODE-1";

        public ServerFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "DalveVanTests-" + Guid.NewGuid().ToString("N"));
            MusicFolder = Path.Combine(Root, "plan");
            Directory.CreateDirectory(Path.Combine(MusicFolder, "push"));
            WriteWav(Path.Combine(MusicFolder, "a.wav"), 1);
            WriteWav(Path.Combine(MusicFolder, "b.wav"), 2);
            CommonTools._dataFolder = Path.Combine(Root, "data");

            Server = new TerminalServer(FreePort(), MusicFolder, new[] { ActivationCode });
            Server.Start();
            // What the App.config setting does on a real start; Mono keeps the configuration it read first,
            // so a setting written here would not be seen.
            ConnectionService.GetInstance().ApiURLS = Server.Url;

            TerminalId = JsonHelper.FromJson<LoginResult>(ConnectionBase.GetInstance().Post(
                ConnectionService.GetInstance().ApiURLS + "mobinf/terminalAction!addTerminal.do?name=shop&code=PC-1&activateCode=" + ActivationCode,
                new byte[0])).info;
        }

        public TerminalServer Server { get; private set; }
        public string Root { get; private set; }
        public string MusicFolder { get; private set; }
        public string TerminalId { get; private set; }

        /// <summary>An address on this machine where nothing listens.</summary>
        public static string DeadUrl()
        {
            return "http://127.0.0.1:" + FreePort() + "/";
        }

        private static int FreePort()
        {
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A silent PCM WAV file (8 kHz, 8-bit, mono) of that many seconds.</summary>
        public static void WriteWav(string path, int seconds)
        {
            int dataLength = 8000 * seconds;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataLength);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                writer.Write(8000);
                writer.Write((short)1);
                writer.Write((short)8);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataLength);
                writer.Write(new byte[dataLength]);
            }
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Root, true);
        }
    }
}

// Stand-in for the terminals' server (not reachable here): it binds terminals to activation codes, hands out
// the plan (the audio files of a folder), keeps each terminal's reported state, hands out the files put in
// the folder's push subfolder once per terminal, keeps the error reports, and serves the song files.
// State is in memory. Result codes are those of the client's eRegeditErrorType; 0 is success.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace MusicTerminalServer
{
    /// <summary>What one terminal has registered and reported.</summary>
    public class Terminal
    {
        public string Id;
        public string ShopName;
        public string MachineCode;
        public string ActivationCode;
        public string Ip;
        public string SoftVersion;
        public int PlayingPos;
        public string Volume;
        public string WifiName;
        public string PlayingSong;
        public string PlaySeek;
        /// <summary>"0": push on.</summary>
        public string PushStatus = "0";
        public readonly HashSet<string> PushedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    public class SoftError
    {
        public string TerminalId;
        public string SoftCode;
        public string SoftVersion;
        public string ErrorMsg;
    }

    public sealed class TerminalServer : IDisposable
    {
        private const int Success = 0, ErrorName = 1, PasswordError = 2, AccountArrears = 3;
        private const string PushFolderName = "push";
        private static readonly string[] AudioExtensions = { ".mp3", ".wav", ".wma", ".ogg", ".aiff", ".flac", ".aac" };

        private readonly object _locker = new object();
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _musicFolder;
        private readonly HashSet<string> _codes;
        private readonly Dictionary<string, Terminal> _terminals = new Dictionary<string, Terminal>();
        private readonly List<SoftError> _errors = new List<SoftError>();
        private string _planSignature;
        private int _planNumber;
        private string _planTime;

        public TerminalServer(int port, string musicFolder, IEnumerable<string> activationCodes)
        {
            Url = "http://127.0.0.1:" + port + "/";
            _musicFolder = Path.GetFullPath(musicFolder);
            _codes = new HashSet<string>(activationCodes);
            _listener.Prefixes.Add(Url);
        }

        public string Url { get; private set; }

        /// <summary>The terminal with that id, or null.</summary>
        public Terminal GetTerminal(string id)
        {
            lock (_locker)
            {
                Terminal terminal;
                return id != null && _terminals.TryGetValue(id, out terminal) ? terminal : null;
            }
        }

        public List<SoftError> Errors
        {
            get { lock (_locker) { return _errors.ToList(); } }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }
                ThreadPool.QueueUserWorkItem(state => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                string raw = context.Request.RawUrl;
                int queryAt = raw.IndexOf('?');
                string path = string.Join("/", (queryAt < 0 ? raw : raw.Substring(0, queryAt)).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
                Dictionary<string, string> query = ParseQuery(queryAt < 0 ? "" : raw.Substring(queryAt + 1));

                if (path.StartsWith("music/", StringComparison.Ordinal))
                {
                    ServeFile(context.Response, Uri.UnescapeDataString(path.Substring("music/".Length)));
                    return;
                }
                object reply;
                lock (_locker)
                {
                    reply = Answer(path, query);
                }
                if (reply == null)
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    byte[] body = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(reply));
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
            }
            catch (ObjectDisposedException)
            {
                // HttpListener has answered it itself (411 for a POST without a length).
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var values = new Dictionary<string, string>();
            foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                values[name] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return values;
        }

        /// <summary>The reply to an API path, or null for a path it does not know.</summary>
        private object Answer(string path, Dictionary<string, string> query)
        {
            Func<string, string> get = name => query.ContainsKey(name) ? query[name] : null;
            Terminal terminal;
            switch (path)
            {
                case "mobinf/terminalAction!addTerminal.do":
                    return AddTerminal(get("name"), get("code"), get("activateCode"), get("ip"), get("softVersion"));

                case "mobinf/terminalAction!getTerminalStatus.do":
                    if ((terminal = GetTerminal(get("id"))) == null)
                        return Failure();
                    terminal.PlayingSong = get("playingSong");
                    terminal.PlaySeek = get("playSeek");
                    ScanPlan();
                    return Reply(new
                    {
                        pushStatus = terminal.PushStatus,
                        planId = _planNumber.ToString(CultureInfo.InvariantCulture),
                        planTime = _planTime,
                        lastMusicUpdate = PlanFiles().Select(f => f.LastWriteTime).DefaultIfEmpty().Max().ToString("yyyy-MM-dd HH:mm:ss")
                    });

                case "mobinf/terminalAction!getPlanMusicList.do":
                    if ((terminal = GetTerminal(get("id"))) == null)
                        return Failure();
                    int pageNo, pageSize;
                    int.TryParse(get("pageNo"), out pageNo);
                    int.TryParse(get("pageSize"), out pageSize);
                    return Reply(new
                    {
                        playingPos = terminal.PlayingPos.ToString(CultureInfo.InvariantCulture),
                        playSeek = terminal.PlaySeek ?? "",
                        musicList = Songs(PlanFiles(), "music/").Skip(Math.Max(pageNo - 1, 0) * pageSize).Take(pageSize).ToList()
                    });

                case "mobinf/terminalAction!updateTerminal.do":
                    if ((terminal = GetTerminal(get("id"))) == null)
                        return Failure();
                    int playingPos;
                    if (int.TryParse(get("playingPos"), out playingPos))
                        terminal.PlayingPos = playingPos;
                    terminal.Volume = get("volume") ?? terminal.Volume;
                    terminal.WifiName = get("wifiName") ?? terminal.WifiName;
                    terminal.SoftVersion = get("softVersion") ?? terminal.SoftVersion;
                    return Reply(terminal.Id);

                case "mobinf/terminalAction!getMaxPlayingPos.do":
                case "mobinf/planAction!getTerminalPlan.do":
                    if ((terminal = GetTerminal(get("id") ?? get("terminalId"))) == null)
                        return Failure();
                    return Reply(new { playingPos = terminal.PlayingPos });

                case "mobinf/terminalAction!getPlanScheMusicList.do":
                    ScanPlan();
                    if (get("planScheId") != _planNumber.ToString(CultureInfo.InvariantCulture))
                        return Failure();
                    return Reply(new { playingPos = 0, musicList = Songs(PlanFiles(), "music/") });

                case "mobinf/terminalMusicAction!getPushMusic.do":
                    if ((terminal = GetTerminal(get("terminalId"))) == null)
                        return Failure();
                    DirectoryInfo pushFolder = new DirectoryInfo(Path.Combine(_musicFolder, PushFolderName));
                    List<FileInfo> newFiles = AudioFiles(pushFolder).Where(f => !terminal.PushedFiles.Contains(f.Name)).ToList();
                    if (newFiles.Count == 0)
                        return Failure();
                    newFiles.ForEach(f => terminal.PushedFiles.Add(f.Name));
                    return Reply(new { musicList = Songs(newFiles, "music/" + PushFolderName + "/") });

                case "mobinf/softErrormsgAction!addSoftError.do":
                    _errors.Add(new SoftError { TerminalId = get("terminalId"), SoftCode = get("softCode"), SoftVersion = get("softVersion"), ErrorMsg = get("errormsg") });
                    return Reply("错误" + _errors.Count + "已记录");
            }
            return null;
        }

        /// <summary>
        /// Binds a terminal: 1 without a shop name, 2 for an unknown code, 3 for a code bound to another machine
        /// code (with that terminal's id); the same machine code gets its terminal back.
        /// </summary>
        private object AddTerminal(string shopName, string machineCode, string code, string ip, string softVersion)
        {
            if (string.IsNullOrWhiteSpace(shopName))
                return new { result = ErrorName, info = "" };
            if (code == null || !_codes.Contains(code))
                return new { result = PasswordError, info = "" };
            Terminal terminal = _terminals.Values.FirstOrDefault(t => t.ActivationCode == code);
            if (terminal != null && terminal.MachineCode != machineCode)
                return new { result = AccountArrears, info = terminal.Id };
            if (terminal == null)
            {
                terminal = new Terminal { Id = (1000 + _terminals.Count + 1).ToString(CultureInfo.InvariantCulture), ActivationCode = code, MachineCode = machineCode };
                _terminals.Add(terminal.Id, terminal);
            }
            terminal.ShopName = shopName;
            terminal.Ip = ip;
            terminal.SoftVersion = softVersion;
            return new { result = Success, info = terminal.Id };
        }

        private static object Reply(object info)
        {
            return new { result = Success, info };
        }

        private static object Failure()
        {
            return new { result = ErrorName, info = (object)null };
        }

        /// <summary>A new plan number and time whenever the plan folder's files change.</summary>
        private void ScanPlan()
        {
            string signature = string.Join("|", PlanFiles().Select(f => f.Name + ":" + f.Length + ":" + f.LastWriteTimeUtc.Ticks));
            if (signature != _planSignature)
            {
                _planSignature = signature;
                _planNumber++;
                _planTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        private List<FileInfo> PlanFiles()
        {
            return AudioFiles(new DirectoryInfo(_musicFolder));
        }

        private static List<FileInfo> AudioFiles(DirectoryInfo folder)
        {
            if (!folder.Exists)
                return new List<FileInfo>();
            return folder.GetFiles().Where(f => AudioExtensions.Contains(f.Extension.ToLowerInvariant()))
                .OrderBy(f => f.Name, StringComparer.Ordinal).ToList();
        }

        private IEnumerable<object> Songs(List<FileInfo> files, string urlFolder)
        {
            return files.Select((f, i) => (object)new
            {
                musicInfoId = Path.GetFileNameWithoutExtension(f.Name),
                sortNum = i + 1,
                name = Path.GetFileNameWithoutExtension(f.Name),
                singer = "",
                album = "",
                url = Url + urlFolder + Uri.EscapeDataString(f.Name)
            });
        }

        /// <summary>Serves a plan file ("name") or a pushed one ("push/name"); nothing outside those folders.</summary>
        private void ServeFile(HttpListenerResponse response, string relative)
        {
            string folder = _musicFolder;
            if (relative.StartsWith(PushFolderName + "/", StringComparison.Ordinal))
            {
                folder = Path.Combine(folder, PushFolderName);
                relative = relative.Substring(PushFolderName.Length + 1);
            }
            string file = Path.Combine(folder, Path.GetFileName(relative));
            if (!File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }
            byte[] data = File.ReadAllBytes(file);
            response.ContentType = "application/octet-stream";
            response.OutputStream.Write(data, 0, data.Length);
        }
    }
}

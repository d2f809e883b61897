// Stand-in for the update server's info part: answers the launcher's requests on TCP port 27500 with
// replies built from a per-game settings file, <dataFolder>/<GameId>.ini.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Threading.Tasks;
using GameUpdateService.ProtoBuf;
using ProtoBuf;
using ProtoBuf.Meta;
using RalbeLor;
using UpdateServerToWelvelioLauncher;

namespace UpdateServer
{
    /// <summary>
    /// A request is a frame of a 2-byte size (the whole frame), a 2-byte command and the protobuf body.
    /// Each is answered with the reply of the same command number, framed as the launcher reads it:
    /// 2-byte size, 2-byte command, a 4-byte checksum word that must be zero, the protobuf body.
    /// </summary>
    /// <remarks>
    /// Settings file: key=value lines, blank lines and lines starting with ';' or '#' are skipped.
    /// A key named like a reply field (GlobalVersion, RepositoryServerAddress, GameLanguagePak, ...) gives
    /// that field in every reply that has it. CompanyId names the company (service region) the game is
    /// served by: a company request, which carries no game id, is answered from the first game file with
    /// that CompanyId. InstallerArgs is sent as an installer_args element ahead of GameLevelUpdate.
    /// </remarks>
    public class InfoServer : IDisposable
    {
        #region Variable

        /// <summary>
        /// The port US4GameInfoStream connects to.
        /// </summary>
        public const int Port = 27500;

        private const string SettingsExtension = ".ini";
        private const string CompanyIdKey = "CompanyId";
        private const string InstallerArgsKey = "InstallerArgs";
        private const string GameIdKey = "GameId";

        // Each request command's message and the reply of the same number.
        private static readonly Dictionary<WelvelioLuacherToUpdateServerCommands, Type[]> _Messages = new Dictionary<WelvelioLuacherToUpdateServerCommands, Type[]>
        {
            { WelvelioLuacherToUpdateServerCommands.CompanyInfoRequest, new[] { typeof(CompanyInfoRequest), typeof(CompanyInfoAcknowledgement) } },
            { WelvelioLuacherToUpdateServerCommands.ServiceInfoGameListRequest, new[] { typeof(ServiceInfoGameListRequest), typeof(ServiceInfoGameListAcknowledgement) } },
            { WelvelioLuacherToUpdateServerCommands.GameInfoLauncherRequest, new[] { typeof(GameInfoLaunchRequest), typeof(GameInfoLaunchAcknowledgement) } },
            { WelvelioLuacherToUpdateServerCommands.GameInfoUpdateRequest, new[] { typeof(GameInfoUpdateRequest), typeof(GameInfoUpdateAcknowledgement) } },
            { WelvelioLuacherToUpdateServerCommands.GameInfoExeEnableRequest, new[] { typeof(GameInfoExeEnableRequest), typeof(GameInfoExeEnableAcknowledgement) } },
            { WelvelioLuacherToUpdateServerCommands.ServiceInfoDisplayRequest, new[] { typeof(ServiceInfoDisplayRequest), typeof(ServiceInfoDisplayAcknowledgement) } },
            { WelvelioLuacherToUpdateServerCommands.VersionInfoReleaseRequest, new[] { typeof(VersionInfoReleaseRequest), typeof(VersionInfoReleaseAcknowledgement) } },
            { WelvelioLuacherToUpdateServerCommands.VersionInfoForwardRequest, new[] { typeof(VersionInfoForwardRequest), typeof(VersionInfoForwardAcknowledgement) } },
            { WelvelioLuacherToUpdateServerCommands.GameInfoLanguageRequest, new[] { typeof(GameInfoLanguageRequest), typeof(GameInfoLanguageAcknowledgement) } },
            { WelvelioLuacherToUpdateServerCommands.GameInfoLevelUpdateRequest, new[] { typeof(GameInfoLevelUpdateRequest), typeof(GameInfoLevelUpdateAcknowledgement) } }
        };

        private readonly string _DataFolder;
        private readonly TcpListener _Listener;
        private readonly List<TcpClient> _Clients = new List<TcpClient>();

        #endregion

        /// <param name="dataFolder">The folder holding the games' settings files.</param>
        /// <param name="host">The address to listen on.</param>
        public InfoServer(string dataFolder, string host = "127.0.0.1")
        {
            _DataFolder = Path.GetFullPath(dataFolder);
            _Listener = new TcpListener(Dns.GetHostAddresses(host).First(), Port);
        }

        public void Start()
        {
            _Listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await _Listener.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    lock (_Clients)
                    {
                        _Clients.Add(client);
                    }
                    var _ = Task.Run(() => Serve(client));
                }
            });
        }

        public void Dispose()
        {
            _Listener.Stop();
            lock (_Clients)
            {
                _Clients.ForEach(x => x.Close());
                _Clients.Clear();
            }
        }

        #region Protocol

        private void Serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                var header = new byte[4];
                while (ReadFully(stream, header))
                {
                    var body = new byte[Math.Max(BitConverter.ToUInt16(header, 0) - header.Length, 0)];
                    if (!ReadFully(stream, body))
                    {
                        break;
                    }

                    var reply = Answer(BitConverter.ToUInt16(header, 2), body);
                    stream.Write(reply, 0, reply.Length);
                }
            }
            catch (Exception e)
            {
                if (e is IOException == false && e is ObjectDisposedException == false)
                {
                    Console.Error.WriteLine(e);
                }
            }
            finally
            {
                lock (_Clients)
                {
                    _Clients.Remove(client);
                }
                client.Close();
            }
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int count = stream.Read(buffer, read, buffer.Length - read);
                if (count <= 0)
                {
                    return false;
                }
                read += count;
            }
            return true;
        }

        private byte[] Answer(ushort command, byte[] body)
        {
            Type[] types;
            if (!_Messages.TryGetValue((WelvelioLuacherToUpdateServerCommands)command, out types))
            {
                // Unknown command: an empty reply of the same number, so the sender is not left waiting.
                return Frame(command, new byte[0]);
            }

            object request;
            using (var ms = new MemoryStream(body))
            {
                request = RuntimeTypeModel.Default.Deserialize(ms, null, types[0]);
            }

            var gameId = types[0].GetProperty(GameIdKey)?.GetValue(request) as string;
            var settings = gameId != null
                ? ReadSettings(gameId)
                : FindCompanySettings(Convert.ToString(types[0].GetProperty(CompanyIdKey)?.GetValue(request), CultureInfo.InvariantCulture));

            var reply = Activator.CreateInstance(types[1]);
            foreach (var property in types[1].GetProperties().Where(x => x.IsDefined(typeof(ProtoMemberAttribute), false)))
            {
                string value;
                if (settings.TryGetValue(property.Name, out value))
                {
                    property.SetValue(reply, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
                }
            }
            var forward = reply as VersionInfoForwardAcknowledgement;
            if (forward != null)
            {
                forward.GameId = gameId;
            }

            string installerArgs;
            var levelUpdate = reply as GameInfoLevelUpdateAcknowledgement;
            if (levelUpdate != null && settings.TryGetValue(InstallerArgsKey, out installerArgs))
            {
                levelUpdate.GameLevelUpdate = $"<installer_args>{SecurityElement.Escape(installerArgs)}</installer_args>{levelUpdate.GameLevelUpdate}";
            }

            using (var ms = new MemoryStream())
            {
                RuntimeTypeModel.Default.Serialize(ms, reply);
                return Frame(command, ms.ToArray());
            }
        }

        private static byte[] Frame(ushort command, byte[] body)
        {
            var frame = new byte[8 + body.Length];
            BitConverter.GetBytes((ushort)frame.Length).CopyTo(frame, 0);
            BitConverter.GetBytes(command).CopyTo(frame, 2);
            // Bytes 4 to 7 stay zero: the checksum word the launcher requires to be zero.
            body.CopyTo(frame, 8);
            return frame;
        }

        #endregion

        #region Settings

        /// <summary>
        /// The game's settings; none when the game has no file.
        /// </summary>
        private Dictionary<string, string> ReadSettings(string gameId)
        {
            var path = Path.Combine(_DataFolder, gameId + SettingsExtension);
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            return ParseSettings(path);
        }

        private Dictionary<string, string> FindCompanySettings(string companyId)
        {
            return Directory.GetFiles(_DataFolder, "*" + SettingsExtension)
                .OrderBy(x => x, StringComparer.Ordinal)
                .Select(ParseSettings)
                .FirstOrDefault(x => x.ContainsKey(CompanyIdKey) && x[CompanyIdKey] == companyId)
                ?? new Dictionary<string, string>();
        }

        private static Dictionary<string, string> ParseSettings(string path)
        {
            var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in File.ReadAllLines(path))
            {
                var text = line.Trim();
                int equals = text.IndexOf('=');
                if (text.StartsWith(";") || text.StartsWith("#") || equals <= 0)
                {
                    continue;
                }
                settings[text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
            }
            return settings;
        }

        #endregion
    }
}

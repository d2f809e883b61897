/*
 * Fetches a game's game, version and service settings from an update server over one TCP
 * connection and writes every reply into the GameInfo passed to the constructor. GetGameAsync
 * connects on first use, starts ProcessRequestService on a pool thread, adds nine US4Request items
 * sharing one Guid to Requests, and polls until they are Completed. The loop sends queued items
 * one at a time, each framed by Serialize and answered by a single blocking exchange in
 * SocketSendReceive. Deserialize and Process copy reply fields into the GameInfo, and XML strings
 * go to SetGameInfoByParsingResult. Disconnect clears _Connected, which ends the loop and fails
 * waiting calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Gaffeine.Controls.Enums;
using Gaffeine.Data;
using Gaffeine.Data.AppLanguages;
using Gaffeine.Data.Enums;
using Gaffeine.Data.Models;
using Gaffeine.Data.Models.Games;
using Gaffeine.Data.Models.NPData;
using Gaffeine.Data.Models.Update;
using GameUpdateService.Agents;
using GameUpdateService.ProtoBuf;
using NCLog;
using ProtoBuf;
using static Gaffeine.Data.Models.Games.Game;
using GameInfoLaunchAcknowledgement = UpdateServerToWelvelioLauncher.GameInfoLaunchAcknowledgement;
using GameInfoLaunchRequest = RalbeLor.GameInfoLaunchRequest;
using PacketPack = GameUpdateService.ProtoBuf.PacketPack;
using CompanyInfoAcknowledgement = UpdateServerToWelvelioLauncher.CompanyInfoAcknowledgement;
using CompanyInfoRequest = RalbeLor.CompanyInfoRequest;
using GameInfoExeEnableAcknowledgement = UpdateServerToWelvelioLauncher.GameInfoExeEnableAcknowledgement;
using GameInfoExeEnableRequest = RalbeLor.GameInfoExeEnableRequest;
using GameInfoLanguageAcknowledgement = UpdateServerToWelvelioLauncher.GameInfoLanguageAcknowledgement;
using GameInfoLanguageRequest = RalbeLor.GameInfoLanguageRequest;
using GameInfoUpdateAcknowledgement = UpdateServerToWelvelioLauncher.GameInfoUpdateAcknowledgement;
using GameInfoUpdateRequest = RalbeLor.GameInfoUpdateRequest;
using VersionInfoReleaseAcknowledgement = UpdateServerToWelvelioLauncher.VersionInfoReleaseAcknowledgement;
using GameInfoLevelUpdateAcknowledgement = UpdateServerToWelvelioLauncher.GameInfoLevelUpdateAcknowledgement;
using GameInfoLevelUpdateRequest = RalbeLor.GameInfoLevelUpdateRequest;
using ServiceInfoDisplayAcknowledgement = UpdateServerToWelvelioLauncher.ServiceInfoDisplayAcknowledgement;
using ServiceInfoDisplayRequest = RalbeLor.ServiceInfoDisplayRequest;
using ServiceInfoGameListAcknowledgement = UpdateServerToWelvelioLauncher.ServiceInfoGameListAcknowledgement;
using ServiceInfoGameListRequest = RalbeLor.ServiceInfoGameListRequest;
using VersionInfoForwardAcknowledgement = UpdateServerToWelvelioLauncher.VersionInfoForwardAcknowledgement;
using VersionInfoForwardRequest = RalbeLor.VersionInfoForwardRequest;
using VersionInfoReleaseRequest = RalbeLor.VersionInfoReleaseRequest;

namespace GameUpdateService
{
    // 게임 업데이트 서버에서 모든 게임대한 정보를 얻어오는 스트림클래스
    public class US4GameInfoStream
    {
        #region Variable      
   
        // 게임 루트 정보 이름
        private const string GameInfoRootNameGameLanguagePak = "game_language_pak";
        private const string GameInfoRootNameGameLevelUpdate = "game_level_update";
        /// <summary>
        /// Besides marking a post-page section, this is the key under which the post-page branch
        /// stores bare text that is not inside any element.
        /// </summary>
        private const string GameInfoRootNameGamePostPage = "postpage";

        // GameInfo 정보
        private GameInfo _CurrentGameInfo = null;
        /// <summary>
        /// Copied once from the game's service region and compared with the id and companyid
        /// attributes, so only this region's gate and game-server entries are kept.
        /// </summary>
        private int _ServiceRegionId;
        private string _GameId;
        /// <summary>
        /// Every connection goes to this fixed TCP port; the server address only supplies the host
        /// to resolve.
        /// </summary>
        private readonly int _Port = 27500;
        private PacketPack _Pack = null;
        /// <summary>
        /// Created by Connect and set to null by Disconnect or a failed connect; it is read both
        /// from GetGameAsync's thread and from the request loop's thread.
        /// </summary>
        private Socket _Socket = null;
        /// <summary>
        /// Starts true and is set true again by each successful Connect. ProcessRequestService runs
        /// only while it is true, and GetGameAsync stops waiting with a NotConnected error once
        /// Disconnect or a failed connect clears it.
        /// </summary>
        private bool _Connected = true;
        /// <summary>
        /// Host name or address text resolved again by Dns on every Connect; the constructor's
        /// server argument takes priority over the game's own address.
        /// </summary>
        private string _UpdaterServerAddress = null;

        /// <summary>
        /// Format from the latest game_region_argument element, copied into each region element
        /// read after it. The field outlives one parse, so a region read before any
        /// game_region_argument in a string gets the value left by an earlier parse, or null.
        /// </summary>
        private string _GameRegionFormat;


        // 게임 루트 정보 이름
        private const string GameInfoRootNameDelete = "delete";
        private const string GameInfoRootNameCheckBeforeRun = "check_before_run";
        private const string GameInfoRootNameRegion = "game_region_argument";
        private const string GameInfoRootNameConvertInfo = "convert_info";
        private const string GameInfoRootNameGatheringPcinfo = "gathering_pcinfo";
        private const string GameInfoRootNameNoDiffNoCompress = "no_diff_no_compress";
        /// <summary>
        /// Both gate sections contain company elements filtered by region, and both set AppId, so
        /// whichever section appears later in the parsed string decides its value.
        /// </summary>
        private const string GameInfoRootNameCligateServer = "cligate_server";
        private const string GameInfoRootNameApigateServer = "apigate_server";
        /// <summary>
        /// Both game-server sections store nothing themselves; their info children are picked up by
        /// the info case as separate start elements.
        /// </summary>
        private const string GameInfoRootNameGameServer = "game_server";
        private const string GameInfoRootNameGameServerEx = "game_server_ex";
        private const string GameInfoRootNameTestControl = "test_control";
        private const string GameInfoRootNameSteamInfo = "steam_info";
        private const string GameInfoRootNameServiceEnable = "service_enable";
        private const string GameInfoRootNameWebUpdate = "web_updating";
        private const string GameInfoRootNameLauncherService = "launcher_service";
        private const string GameInfoRootNameInstallerArgs = "installer_args";
        private const string GameInfoRootNameHotfix = "hotfix";
        private const string GameInfoRootName64BitExecution = "game_64bit_execution";

        // 게임 정보 요소 이름
        private const string GameInfoElementNameCompany = "company";
        private const string GameInfoElementNameId = "id";
        private const string GameInfoElementNameIp = "ip";
        /// <summary>
        /// Port attribute on company and info elements; company ports must fit a UInt16, while info
        /// ports are passed on as text.
        /// </summary>
        private const string GameInfoElementNamePort = "port";
        private const string GameInfoElementNameProgramid = "programid";
        private const string GameInfoElementNameAppid = "appid";
        /// <summary>
        /// Matched by name alone, so info elements under either game-server section, or anywhere
        /// else in a parsed string, become game-server entries when their companyid matches.
        /// </summary>
        private const string GameInfoElementNameInfo = "info";
        private const string GameInfoElementNameLanguageArgument = "game_language_argument";
        /// <summary>
        /// File, folder and url elements add delete entries wherever they occur in a parsed string,
        /// since the parser switches on names and ignores nesting.
        /// </summary>
        private const string GameInfoElementNameFile = "file";
        private const string GameInfoElementNameFolder = "folder";
        private const string GameInfoElementNameUrl = "url";
        private const string GameInfoElementNameRegion = "region";
        private const string GameInfoElementNameMailTemplate = "mail_template";
        private const string GameInfoElementNameNoRoleUrl = "no_role_url";
        private const string GameInfoElementNameUse = "use";
        /// <summary>
        /// The comparison is ordinal and case-sensitive: only the exact text on turns a use or
        /// redirect attribute on, and any other value gives false.
        /// </summary>
        private const string GameInfoElementValueOn = "on";
        private const string GameInfoElementNameGameId = "game_id";
        private const string GameInfoElementNameRedirect = "redirect";
        private const string GameInfoElementNameGame64BitExcution = "game_64bit_execution";
        private const string GameInfoElementNamePath = "path";
        private const string GameInfoElementNameType = "type";
        private const string GameInfoElementNameState = "state";
        private const string GameInfoElementNameBadge = "badge";
        private const string GameInfoElementNameExternal = "external";
        private const string GameInfoElementNameVersion = "version";
        private const string GameInfoElementNameGv = "gv";
        /// <summary>
        /// Attribute on info elements, compared with the service region id before the entry is
        /// read.
        /// </summary>
        private const string GameInfoElementNameCompanyId = "companyid";
        private const string GameInfoElementNameInfoName = "name";
        private const string GameInfoElementNameUseOnly = "use_only";
        /// <summary>
        /// Used by game_language_argument, game_region_argument and game_level_update.
        /// </summary>
        private const string GameInfoElementNameFormat = "format";
        private const string GameInfoElementNameValue = "value";
        private const string GameInfoElementNameTotal = "total";
        private const string GameInfoElementNameAlternativeRoleId = "alternative_role_id";

        #endregion

        #region Public routine

        /// <summary>
        /// One list per stream, whose replies go into its own GameInfo. GetGameAsync adds its requests
        /// here, and this stream's ProcessRequestService loop takes unfinished items; both lock it.
        /// </summary>
        readonly List<US4Request> Requests = new List<US4Request>();


        // 생성자
        // 게임 정보 Param 으로 받기 , game_id 만 있으면 됨

        public US4GameInfoStream(GameInfo game, string server = null)
        {
            // GameInfo is a class here, so the caller's object itself is filled in place by every
            // reply this stream processes, and GetGameAsync returns this same object.
            _CurrentGameInfo = game;
            // Reset once per stream and afterwards only appended to by parsing, so each later
            // GetGameAsync on the same stream adds the delete entries from its replies to those
            // already there.
            _CurrentGameInfo.DeleteInfos = new List<DeleteInfo>();

            // An explicit non-empty server wins; with null or an empty string the game's
            // UpdateServerAddress is used instead.
            if (string.IsNullOrEmpty(server))
            {
                _UpdaterServerAddress = game.UpdateServerAddress;
            }
            else
            {
                _UpdaterServerAddress = server;
            }
            // Copied once, so parsing filters by the region held at construction, while the two
            // requests that send CompanyId read ServiceRegion.Id again each time.
            _ServiceRegionId = game.ServiceRegion.Id;
        }



        /// <summary>
        /// Only the first resolved address is tried. The connect waits 2000 ms, and a timeout is
        /// raised as socket error 10060.
        /// </summary>
        protected bool Connect()
        {
            try
            {
                Logger.Instance.Debug($"GameID : {_CurrentGameInfo.GameId} up4svr connect addr: {_UpdaterServerAddress}");

                // An unresolvable name throws SocketException, handled below as a false return; a
                // null address throws ArgumentNullException, which this catch does not handle.
                // Whichever address family the resolver lists first is used.
                var ipaddress = Dns.GetHostAddresses(_UpdaterServerAddress).FirstOrDefault();
                if (ipaddress == null)
                {
                    // An empty lookup result returns false before any socket is touched, so a
                    // previous socket, if there is one, stays as it was.
                    return false;
                }

                IPEndPoint endpoint = new IPEndPoint(ipaddress, _Port);
                Logger.Instance.Debug($"up4svr connect ip: {ipaddress}");

                // Any earlier socket is closed before being replaced, so a reconnect from
                // SocketSendReceive does not leave the old handle open.
                _Socket?.Close();
                _Socket = new Socket(ipaddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                IAsyncResult result = _Socket.BeginConnect(endpoint, null, null);
                // Waits at most 2000 ms for the asynchronous connect; on timeout the pending
                // attempt is ended by closing the socket in the catch.
                bool success = result.AsyncWaitHandle.WaitOne(2000, false);
                if (success)
                {
                    // EndConnect rethrows a refused or failed connect as SocketException, which
                    // reaches the same catch and returns false.
                    _Socket.EndConnect(result);
                    _Socket.SendTimeout = 1000 *5 ;
                    // Re-arms the flag that Disconnect or an earlier failed connect cleared, so a
                    // request loop started after this will run.
                    _Connected = true;
                }
                else
                {
                    // A timeout is turned into SocketException so it takes the same cleanup path
                    // as a refused connect.
                    throw new SocketException((int)SocketError.TimedOut);
                }

                return true;
            }
            catch (SocketException e)
            {
                Logger.Instance.Error(e);
                // The flag is cleared and the socket discarded only when a socket exists; a lookup
                // failure before the first socket was ever created leaves _Connected unchanged.
                if (_Socket != null)
                {
                    _Connected = false;
                    _Socket.Close();
                    _Socket = null;   
                }
                return false;
            }
        }

        /// <summary>
        /// Sends the game id with the service region id as CompanyId; the reply sets skin name,
        /// full-download fields and PostPageUrl. Like every Get...Request method here, it builds
        /// one protobuf message, frames it with its command code and blocks in SocketSendReceive
        /// until one reply has been read and handed to Process. True means that exchange ran;
        /// socket and parsing errors come out as exceptions rather than false.
        /// </summary>
        protected bool GetServiceInfoDisplayRequest(string gameId)
        {
            var request = new ServiceInfoDisplayRequest()
            {
                GameId = gameId,
                CompanyId = (uint)_CurrentGameInfo.ServiceRegion.Id
            };

            // Factory pairs the command code with the message; Serialize later uses the same code
            // to pick the cast, so the two must agree.
            var pack = PacketPack.Factory<ServiceInfoDisplayRequest>(
                (ushort)WelvelioLuacherToUpdateServerCommands.ServiceInfoDisplayRequest,
                request);

            // Serialize returns null for a command it has no case for; every command built in this
            // file has one.
            byte[] sendBuffer = Serialize(pack);

            return SocketSendReceive(sendBuffer);   
        }

        /// <summary>
        /// Builds the same VersionInfoReleaseRequest as GetVersionInfoReleaseRequest; its reply
        /// sets the global version, download index, P2P settings, update thresholds, file-info hash
        /// and total download file count.
        /// </summary>
        protected bool GetVersionInfoRequest(string gameId)
        {
            var request = new VersionInfoReleaseRequest()
            {
                GameId = gameId
            };

            var pack = PacketPack.Factory<VersionInfoReleaseRequest>(
                (ushort)WelvelioLuacherToUpdateServerCommands.VersionInfoReleaseRequest,
                request);

            byte[] sendBuffer = Serialize(pack);

            return SocketSendReceive(sendBuffer);
        }
        /// <summary>
        /// Its reply sets game name, executable name and arguments, the second update server
        /// address, the auto flags, the hide flag and the update method.
        /// </summary>
        private bool GetGameInfoLauncherRequest(string gameId)
        {
            var request = new GameInfoLaunchRequest()
            {
                GameId = gameId
            };

            var pack = PacketPack.Factory<GameInfoLaunchRequest>(
                (ushort)WelvelioLuacherToUpdateServerCommands.GameInfoLauncherRequest,
                request);

            byte[] sendBuffer = Serialize(pack);

            return SocketSendReceive(sendBuffer);
        }

        /// <summary>
        /// Its reply fills the VersionInfoForward object held by the game, which must already
        /// exist, since Process only assigns its properties.
        /// </summary>
        private bool GetVersionInfoForwardRequest(string gameId)
        {
            var request = new VersionInfoForwardRequest()
            {
                GameId = gameId
            };

            var pack = PacketPack.Factory<VersionInfoForwardRequest>(
                (ushort)WelvelioLuacherToUpdateServerCommands.VersionInfoForwardRequest,
                request);

            byte[] sendBuffer = Serialize(pack);

            return SocketSendReceive(sendBuffer);
        }

        /// <summary>
        /// Its reply sets only RepositoryUrl and TrackerUrl, from the repository and tracker
        /// addresses.
        /// </summary>
        private bool GetGameInfoUpdateRequest(string gameId)
        {
            var request = new GameInfoUpdateRequest()
            {
                GameId = gameId
            };

            var pack = PacketPack.Factory<GameInfoUpdateRequest>(
                (ushort)WelvelioLuacherToUpdateServerCommands.GameInfoUpdateRequest,
                request);

            byte[] sendBuffer = Serialize(pack);

            return SocketSendReceive(sendBuffer);
        }

        /// <summary>
        /// Its reply carries one XML string that is parsed, not stored, into the level-update
        /// attributes and entries.
        /// </summary>
        private bool GetGameInfoLevelUpdateRequest(string gameId)
        {
            var request = new GameInfoLevelUpdateRequest()
            {
                GameId = gameId
            };

            var pack = PacketPack.Factory<GameInfoLevelUpdateRequest>(
                (ushort)WelvelioLuacherToUpdateServerCommands.GameInfoLevelUpdateRequest,
                request);

            byte[] sendBuffer = Serialize(pack);

            return SocketSendReceive(sendBuffer);
        }
        
        /// <summary>
        /// Its reply stores the language argument and language pack strings and then parses both.
        /// </summary>
        private bool GetGameInfoLanguageRequest(string gameId)
        {
            var request = new GameInfoLanguageRequest()
            {
                GameId = gameId,
            };

            var pack = PacketPack.Factory<GameInfoLanguageRequest>(
                (ushort)WelvelioLuacherToUpdateServerCommands.GameInfoLanguageRequest,
                request);

            byte[] sendBuffer = Serialize(pack);

            return SocketSendReceive(sendBuffer);
        }

        /// <summary>
        /// Its reply sets ExeEnableFlag, cast straight to the ExeEnableFlags enum.
        /// </summary>
        private bool GetGameInfoExeEnableRequest(string gameId)
        {
            var request = new GameInfoExeEnableRequest()
            {
                GameId = gameId,
            };

            var pack = PacketPack.Factory<GameInfoExeEnableRequest>(
                (ushort)WelvelioLuacherToUpdateServerCommands.GameInfoExeEnableRequest,
                request);

            byte[] sendBuffer = Serialize(pack);

            return SocketSendReceive(sendBuffer);
        }

        /// <summary>
        /// Only the service region id goes into the request, so the answer depends on the region,
        /// not on gameId; the reply sets LicenseVersion and CompanyName.
        /// </summary>
        private bool GetCompanyInfoResuest(string gameId)
        {
            var request = new CompanyInfoRequest()
            {
                CompanyId = (uint)_CurrentGameInfo.ServiceRegion.Id
            };

            var pack = PacketPack.Factory(
                (ushort)WelvelioLuacherToUpdateServerCommands.CompanyInfoRequest, request);

            byte[] sendBuffer = Serialize(pack);

            return SocketSendReceive(sendBuffer);
        }


        #endregion

        #region private routine

        #region Protocol Layer

        // 패킷을 바이너리 데이터로으로 직렬화시킨다.
        // 패킷포멧(size + command + data(protobuf))
        
        // Request to Update Server
        private byte[] Serialize(PacketPack pack)
        {
            // Writes the protobuf body first, starting at offset 4, and then goes back to fill the
            // 4 bytes reserved for the header, because the size field needs the final length.
            // Setting Position past the end of an empty stream is allowed, and the first write
            // fills the gap with zeros that the header later overwrites.
            using (var ms = new MemoryStream())
            {
                // data
                ms.Position = 4;
                Logger.Instance.Debug("command : " + pack.Command);

                // The command decides which protobuf type Data is cast to, so Data must be of that
                // message type; any other type throws InvalidCastException.
                switch ((WelvelioLuacherToUpdateServerCommands)pack.Command)
                {
                    case WelvelioLuacherToUpdateServerCommands.CompanyInfoRequest:
                        {
                            Serializer.Serialize(ms, (CompanyInfoRequest)pack.Data);
                            break;
                        }
                    case WelvelioLuacherToUpdateServerCommands.GameInfoExeEnableRequest:
                        {
                            Serializer.Serialize(ms, (GameInfoExeEnableRequest)pack.Data);
                            break;
                        }
                    case WelvelioLuacherToUpdateServerCommands.GameInfoLanguageRequest:
                        {
                            Serializer.Serialize(ms, (GameInfoLanguageRequest)pack.Data);
                            break;
                        }
                    case WelvelioLuacherToUpdateServerCommands.GameInfoLauncherRequest:
                        {
                            Serializer.Serialize(ms, (GameInfoLaunchRequest)pack.Data);
                            break;
                        }
                    case WelvelioLuacherToUpdateServerCommands.GameInfoLevelUpdateRequest:
                        {
                            Serializer.Serialize(ms, (GameInfoLevelUpdateRequest)pack.Data);
                            break;
                        }
                    case WelvelioLuacherToUpdateServerCommands.GameInfoUpdateRequest:
                        {
                            Serializer.Serialize(ms, (GameInfoUpdateRequest)pack.Data);
                            break;
                        }
                    case WelvelioLuacherToUpdateServerCommands.ServiceInfoDisplayRequest:
                        {
                            Serializer.Serialize(ms, (ServiceInfoDisplayRequest)pack.Data);
                            break;
                        }
                    case WelvelioLuacherToUpdateServerCommands.ServiceInfoGameListRequest:
                        {
                            Serializer.Serialize(ms, (ServiceInfoGameListRequest)pack.Data);
                            break;
                        }
                    case WelvelioLuacherToUpdateServerCommands.VersionInfoForwardRequest:
                        {
                            Serializer.Serialize(ms, (VersionInfoForwardRequest)pack.Data);
                            break;
                        }
                    case WelvelioLuacherToUpdateServerCommands.VersionInfoReleaseRequest:
                        {
                            Serializer.Serialize(ms, (VersionInfoReleaseRequest)pack.Data);
                            break;
                        }
                    default:
                        {
                            // An unknown command produces no bytes at all and returns null.
                            Logger.Instance.Debug("UCPacketAssemble : Request packet command was not founds");
                            return null;
                        }
                }

                // The size counts the header too. Example: a 10-byte body leaves Position at 14,
                // so packetSize is 14 and dataSize 10. Frames longer than 65535 bytes would wrap
                // in these casts.
                UInt16 packetSize = (UInt16)ms.Position;
                // Only written to the log; it is not part of the frame.
                UInt16 dataSize = (UInt16)(ms.Position - 4);

                // preamble
                ms.Position = 0;
                // BitConverter writes in the machine's byte order; the size goes at offset 0,
                // where the reply parser also reads its own size field.
                byte[] preamble = BitConverter.GetBytes(packetSize);
                ms.Write(preamble, 0, preamble.Length); // size

                // checksum - 체크섬 해제
                preamble = BitConverter.GetBytes(pack.Command);
                // The command follows the size, completing the header in front of the body.
                ms.Write(preamble, 0, preamble.Length); // command

                Logger.Instance.Debug("data length : " + dataSize);
                // ToArray copies the whole stream whatever the current Position, so the body
                // written earlier is included after the header.
                return ms.ToArray();
            }
        }
        private PacketPack Deserialize(byte[] buffer, int length)
        {
            // Replies carry an 8-byte header: size at offset 0, command at 2 and a 32-bit checksum
            // at 4. Anything shorter, including a 0-byte read from a closed connection, gives
            // null, which Process ignores.
            if (buffer == null || length < 8 || length > buffer.Length)
                return null;

            // packetSize is read but never compared with length. SocketSendReceive has already read
            // on until the whole frame was received.
            int packetSize = BitConverter.ToInt16(buffer, 0);
            // Selects the acknowledgement type below; it is a different enum from the request
            // commands used by Serialize.
            ushort packetCommand = BitConverter.ToUInt16(buffer, 2);

            // 데이터를 구현하기전 예외처리 - 예외만 처리하기로 결정
            int checksum = BitConverter.ToInt32(buffer, 4);
            // Only the low 16 bits of the checksum have to be zero: a value of 65536 passes, while
            // 1 rejects the packet.
            if ((ushort)checksum != 0)
                return null;

            PacketPack pack;

            // Copies the body after the header into its own stream, so protobuf reads from the
            // start of the message and stops at the given length rather than at the end of the
            // 65535-byte receive buffer.
            using (var ps = new MemoryStream())
            {
                // set data    
                ps.Write(buffer, 8, length - 8);

                // Rewinding is required because Write left Position at the end, where Deserialize
                // would find nothing to read.
                ps.Position = 0;
                // The command is kept so Process can cast Data back to the same acknowledgement
                // type.
                pack = new PacketPack { Command = packetCommand };

                // A malformed body makes the protobuf call throw, and the exception travels up
                // through SocketSendReceive to the request loop.
                switch ((UpdateServertoWelvelioLuacherCommands)packetCommand)
                {
                    case UpdateServertoWelvelioLuacherCommands.CompanyInfoAcknowledgement:
                        {
                            pack.Data = Serializer.Deserialize<CompanyInfoAcknowledgement>(ps);
                            break;
                        }
                    case UpdateServertoWelvelioLuacherCommands.GameInfoExeEnableAcknowledgement:
                        {
                            pack.Data = Serializer.Deserialize<GameInfoExeEnableAcknowledgement>(ps);
                            break;
                        }
                    case UpdateServertoWelvelioLuacherCommands.GameInfoLanguageAcknowledgement:
                        {
                            pack.Data = Serializer.Deserialize<GameInfoLanguageAcknowledgement>(ps);
                            break;
                        }
                    case UpdateServertoWelvelioLuacherCommands.GameInfoLauncherAcknowledgement:
                        {
                            pack.Data = Serializer.Deserialize<GameInfoLaunchAcknowledgement>(ps);
                            break;
                        }
                    case UpdateServertoWelvelioLuacherCommands.GameInfoLevelUpdateAcknowledgement:
                        {
                            pack.Data = Serializer.Deserialize<GameInfoLevelUpdateAcknowledgement>(ps);
                            break;
                        }
                    case UpdateServertoWelvelioLuacherCommands.GameInfoUpdateAcknowledgement:
                        {
                            pack.Data = Serializer.Deserialize<GameInfoUpdateAcknowledgement>(ps);
                            break;
                        }
                    case UpdateServertoWelvelioLuacherCommands.ServiceInfoDisplayAcknowledgement:
                        {
                            pack.Data = Serializer.Deserialize<ServiceInfoDisplayAcknowledgement>(ps);
                            break;
                        }
                    case UpdateServertoWelvelioLuacherCommands.ServiceInfoGameListAcknowledgement:
                        {
                            pack.Data = Serializer.Deserialize<ServiceInfoGameListAcknowledgement>(ps);
                            break;
                        }
                    case UpdateServertoWelvelioLuacherCommands.VersionInfoForwardAcknowledgement:
                        {
                            pack.Data = Serializer.Deserialize<VersionInfoForwardAcknowledgement>(ps);
                            break;
                        }
                    case UpdateServertoWelvelioLuacherCommands.VersionInfoReleaseAcknowledgement:
                        {
                            pack.Data = Serializer.Deserialize<VersionInfoReleaseAcknowledgement>(ps);
                            break;
                        }
                    default:
                        {
                            // An unknown reply command is logged and dropped as null.
                            Logger.Instance.Debug($"Ack Packet command was not founds. : {packetCommand}");
                            return null;
                        }
                }
            }

            return pack;
        }

        #endregion

        // 수신 데이터 처리
        private void Process(PacketPack pack)
        {
            // Null covers short, checksum-rejected or unknown replies; they change nothing, and
            // SocketSendReceive still returns true.
            if (pack == null)
                return; // 검증된 데이터 외에는 받아들이지 않아야 하므로.. return

            UpdateServertoWelvelioLuacherCommands command = (UpdateServertoWelvelioLuacherCommands)pack.Command;

            switch (command)
            {
                case UpdateServertoWelvelioLuacherCommands.VersionInfoReleaseAcknowledgement:
                    {
                        // Data was created by Deserialize from this same command value, so the
                        // cast matches its type.
                        var ack = (VersionInfoReleaseAcknowledgement)pack.Data;
                        // Convert.ToInt32 throws if a field cannot be turned into an int, which
                        // aborts the rest of this case with the earlier fields already set.
                        _CurrentGameInfo.GlobalVersion = Convert.ToInt32(ack.GlobalVersion);
                        _CurrentGameInfo.DownloadIndex = Convert.ToInt32(ack.DownloadFileIndex);
                        _CurrentGameInfo.P2PEnableFlag = Convert.ToInt32(ack.P2PEnableFlag);
                        _CurrentGameInfo.P2PPeerCount = Convert.ToInt32(ack.P2PPeerCount);
                        _CurrentGameInfo.MultiVersionUpdateMode = Convert.ToInt32(ack.MultiVersionUpdateMode);
                        _CurrentGameInfo.FileInfoHashValue = ack.FileInfoHashValue;
                        _CurrentGameInfo.DirectUpdateThreshold = Convert.ToInt32(ack.DirectUpdateThreshold);
                        _CurrentGameInfo.SequentialUpdateThreshold = Convert.ToInt32(ack.SequentialUpdateThreshold);
                        _CurrentGameInfo.TotalDownloadFileCount = Convert.ToInt32(ack.TotalDownloadFileCount);

                        Logger.Instance.Debug($"VersionInfoReleaseAcknowledgement");

                        break;
                    }
                case UpdateServertoWelvelioLuacherCommands.VersionInfoForwardAcknowledgement:
                    {
                        var ack = (VersionInfoForwardAcknowledgement)pack.Data;
                        // Values are copied without conversion, and VersionInfoForward must
                        // already be non-null, since only its properties are assigned.
                        _CurrentGameInfo.VersionInfoForward.ForwardDirectUpdateThreshold = ack.ForwardDirectUpdateThreshold;
                        _CurrentGameInfo.VersionInfoForward.ForwardFileInfoHashValue = ack.ForwardFileInfoHashValue;
                        _CurrentGameInfo.VersionInfoForward.ForwardMultiVersionUpdateMode = ack.ForwardMultiVersionUpdateMode;
                        _CurrentGameInfo.VersionInfoForward.ForwardSequentialUpdateThreshold = ack.ForwardSequentialUpdateThreshold;
                        _CurrentGameInfo.VersionInfoForward.ForwardVersion = ack.ForwardVersion;
                        _CurrentGameInfo.VersionInfoForward.GameId = ack.GameId;
                        _CurrentGameInfo.VersionInfoForward.P2PEnableFlag = ack.P2PEnableFlag;
                        _CurrentGameInfo.VersionInfoForward.P2PPeerCount = ack.P2PPeerCount;

                        Logger.Instance.Debug($"VersionInfoForwardAcknowledgement");

                        break;
                    }
                case UpdateServertoWelvelioLuacherCommands.GameInfoLauncherAcknowledgement:
                    {
                        var ack = (GameInfoLaunchAcknowledgement)pack.Data;
                        // String fields from the launch reply are copied as sent; the numeric
                        // flags below go through Convert.ToInt32.
                        _CurrentGameInfo.GameName = ack.GameName;
                        _CurrentGameInfo.ExeFileName = ack.ExeFileName;
                        _CurrentGameInfo.ExeArgument = ack.ExeArgument;
                        _CurrentGameInfo.UpdateServerAddress2 = ack.UpdateServerAddress2;
                        _CurrentGameInfo.AutoUpdateFlag = Convert.ToInt32(ack.AutoUpdateFlag);
                        _CurrentGameInfo.AutoExeFlag = Convert.ToInt32(ack.AutoExeFlag);
                        _CurrentGameInfo.AutoSeparateUpdateFlag = Convert.ToInt32(ack.AutoSeparateUpdateFlag);
                        _CurrentGameInfo.AutoInstallFlag = Convert.ToInt32(ack.AutoInstallFlag);
                        // The numeric code is cast to LegacyUpdateMethodCode and translated by
                        // ToUpdateMethod; the raw code itself is not stored.
                        _CurrentGameInfo.UpdateMethod = ((LegacyUpdateMethodCode)ack.UpdateMethodCode).ToUpdateMethod();
                        _CurrentGameInfo.AutoExitFlag = Convert.ToInt32(ack.AutoExitFlag);
                        _CurrentGameInfo.HideFlag = Convert.ToInt32(ack.HideFlag);

                        Logger.Instance.Debug($"GameInfoLaunchAcknowledgement: ");

                        break;
                    }
                case UpdateServertoWelvelioLuacherCommands.GameInfoUpdateAcknowledgement:
                    {
                        var ack = (GameInfoUpdateAcknowledgement)pack.Data;
                        _CurrentGameInfo.RepositoryUrl = ack.RepositoryServerAddress;
                        _CurrentGameInfo.TrackerUrl = ack.TrackerAddress;

                        Logger.Instance.Debug($"GameInfoUpdateAcknowledgement");
                        break;
                    }
                case UpdateServertoWelvelioLuacherCommands.ServiceInfoDisplayAcknowledgement:
                    {
                        var ack = (ServiceInfoDisplayAcknowledgement)pack.Data;
                        _CurrentGameInfo.SkinName = ack.SkinName;
                        _CurrentGameInfo.FullDownloadUrl = ack.FullDownloadUrl;
                        // PostPageUrl is stored as sent and, after the log line, also parsed as an
                        // XML fragment into MapInfo[GamePostPage]; a null value there makes
                        // StringReader throw ArgumentNullException.
                        _CurrentGameInfo.PostPageUrl = ack.PostPageUrl;
                        // An empty or missing size gives 0; otherwise the text must be a whole
                        // number, for example "1048576" gives 1048576.
                        _CurrentGameInfo.FullDownloadSize = !string.IsNullOrEmpty(ack.FullDownloadSize) ? Convert.ToInt64(ack.FullDownloadSize) : 0;
                        _CurrentGameInfo.FullDownloadVersion = ack.FullDownloadVersion;
                        _CurrentGameInfo.FullDownloadType = Convert.ToInt32(ack.FullDownloadType);
                        Logger.Instance.Debug($"ServiceInfoDisplayAcknowledgement");

                        // xml parsing postpage
                        SetGameInfoByParsingResult(GameInfoKind.GamePostPage, ack.PostPageUrl);
                        break;
                    }
                case UpdateServertoWelvelioLuacherCommands.GameInfoLanguageAcknowledgement:
                    {
                        // xml parsing argument
                        var ack = (GameInfoLanguageAcknowledgement)pack.Data;
                        // Both raw strings are kept, then parsed in this order, argument first;
                        // each parse starts in its own kind, though marker elements inside can
                        // switch it.
                        _CurrentGameInfo.GameLaunguageArgument = ack.GameLanguageArgument;
                        _CurrentGameInfo.GameLanguagePackage = ack.GameLanguagePak;
                        SetGameInfoByParsingResult(GameInfoKind.LanguageArgumentInfo, ack.GameLanguageArgument);
                        SetGameInfoByParsingResult(GameInfoKind.LanguagePakInfo, ack.GameLanguagePak);
                        Logger.Instance.Debug($"GameInfoLanguageAcknowledgement");
                        break;
                    }
                case UpdateServertoWelvelioLuacherCommands.CompanyInfoAcknowledgement:
                    {
                        var ack = (CompanyInfoAcknowledgement)pack.Data;
                        _CurrentGameInfo.LicenseVersion = Convert.ToInt32(ack.LicenseVersion);
                        _CurrentGameInfo.CompanyName = ack.CompanyName;
                        Logger.Instance.Debug($"CompanyInfoAcknowledgement");
                        break;
                    }
                case UpdateServertoWelvelioLuacherCommands.GameInfoExeEnableAcknowledgement:
                    {
                        var ack = (GameInfoExeEnableAcknowledgement)pack.Data;
                        // A plain cast: numbers with no named ExeEnableFlags value are kept as
                        // they are.
                        _CurrentGameInfo.ExeEnableFlag = (ExeEnableFlags)ack.ExeEnableFlag;
                        Logger.Instance.Debug($"GameInfoExeEnableAcknowledgement");
                        break;
                    }
                case UpdateServertoWelvelioLuacherCommands.GameInfoLevelUpdateAcknowledgement:
                    {
                        // xml parsing argument
                        var ack = (GameInfoLevelUpdateAcknowledgement)pack.Data;
                        // Only the parsed form of this string is kept; no raw copy is stored.
                        SetGameInfoByParsingResult(GameInfoKind.LevelUpdateInfo, ack.GameLevelUpdate);
                        Logger.Instance.Debug($"GameInfoLevelUpdateAcknowledgement");
                        break;
                    }

                // ServiceInfoGameListAcknowledgement, which Deserialize accepts, has no case here
                // and so changes nothing.
                default:
                    Logger.Instance.Debug($"receive packet command was not founds.");
                    break;
            }
        }

        private void SetGameInfoByParsingResult(GameInfoKind infoType, string argument)
        {
            // Fragment conformance lets the string hold several top-level elements or plain text,
            // and IgnoreWhitespace drops whitespace-only nodes between them.
            XmlReaderSettings settings = new XmlReaderSettings { IgnoreWhitespace = true, ConformanceLevel = ConformanceLevel.Fragment };

            // Post-page strings are handled apart: every element becomes a name/text pair, so none
            // of the switch names below apply to them.
            if (infoType == GameInfoKind.GamePostPage)
            {
                // All language text
                using (var reader = XmlReader.Create(new StringReader(argument), settings))
                {
                    while (reader.Read())
                        if (reader.IsStartElement())
                        {
                            // The list for a kind is created on first use and then only appended
                            // to, so repeated fetches on one stream add the same pairs again.
                            if (_CurrentGameInfo.MapInfo[infoType] == null)
                                _CurrentGameInfo.MapInfo[infoType] = new List<KeyValuePair<string, string>>();

                            // ReadString returns the element's text and leaves the reader on its
                            // end tag. Example: an element a holding x adds the pair (a, x).
                            _CurrentGameInfo.MapInfo[infoType].Add(new KeyValuePair<string, string>(reader.Name, reader.ReadString()));
                        }
                        else if (reader.NodeType == XmlNodeType.Text)
                        {
                            if (_CurrentGameInfo.MapInfo[infoType] == null)
                                _CurrentGameInfo.MapInfo[infoType] = new List<KeyValuePair<string, string>>();

                            // Text outside any element, such as a bare string with no markup, is
                            // stored under the postpage key.
                            _CurrentGameInfo.MapInfo[infoType].Add(new KeyValuePair<string, string>(GameInfoRootNameGamePostPage, reader.Value));
                        }
                }

                return;
            }

            // Here element names drive a switch, and infoType works as running state: marker
            // elements such as mail_template, postpage, game_language_pak, game_level_update and
            // game_language_argument change it, and every unrecognised element that follows is
            // stored under the new kind until another marker changes it, since ending an element
            // does not restore it.
            using (var reader = XmlReader.Create(new StringReader(argument), settings))
            {
                while (reader.Read())
                    if (reader.IsStartElement())
                    {
                        // Names are matched regardless of nesting depth. Each continue goes on to
                        // the next Read, so a case that moved to an attribute resumes from that
                        // element.
                        switch (reader.Name)
                        {
                            #region Base items

                            // 게이 정보
                            case GameInfoRootNameDelete:
                                // The delete wrapper itself stores nothing; its file, folder and
                                // url children arrive as their own start elements.
                                continue;

                            case GameInfoElementNameFile:
                                // The element text is the path; an empty element gives an empty
                                // path.
                                string filePath = reader.ReadString();
                                _CurrentGameInfo.DeleteInfos.Add(new DeleteInfo
                                {
                                    DeleteInfoType = DeleteInfoType.File,
                                    Path = filePath
                                });
                                continue;

                            case GameInfoElementNameFolder:
                                string folderPath = reader.ReadString();
                                _CurrentGameInfo.DeleteInfos.Add(new DeleteInfo
                                {
                                    DeleteInfoType = DeleteInfoType.Folder,
                                    Path = folderPath
                                });
                                continue;

                            case GameInfoElementNameUrl:
                                string urlPath = reader.ReadString();
                                _CurrentGameInfo.DeleteInfos.Add(new DeleteInfo
                                {
                                    DeleteInfoType = DeleteInfoType.Url,
                                    Path = urlPath
                                });
                                continue;

                            case GameInfoRootNameCheckBeforeRun:
                                // MoveToAttribute returns false and leaves the reader where it was
                                // when the attribute is absent, so Value then holds the element's
                                // empty value or, after an earlier successful move, that
                                // attribute's value. The same holds for every attribute read
                                // below.
                                reader.MoveToAttribute(GameInfoElementNameUse);
                                _CurrentGameInfo.CheckBeforeRun = reader.Value == GameInfoElementValueOn;
                                continue;

                            case GameInfoRootNameConvertInfo:
                                // Reads game_id, url and redirect from the same element; only
                                // redirect is turned into a flag.
                                reader.MoveToAttribute(GameInfoElementNameGameId);
                                _CurrentGameInfo.ConvertGameId = reader.Value;
                                reader.MoveToAttribute(GameInfoElementNameUrl);
                                _CurrentGameInfo.ConvertSetupUrl = reader.Value;
                                reader.MoveToAttribute(GameInfoElementNameRedirect);
                                _CurrentGameInfo.IsRedirect = reader.Value == GameInfoElementValueOn;
                                continue;

                            case GameInfoElementNameGame64BitExcution:
                                reader.MoveToAttribute(GameInfoRootName64BitExecution);
                                // The use attribute sets the 64-bit flag and path gives the 64-bit
                                // client path.
                                reader.MoveToAttribute(GameInfoElementNameUse);
                                _CurrentGameInfo.IsSupport64BitGameClient = reader.Value == GameInfoElementValueOn;
                                reader.MoveToAttribute(GameInfoElementNamePath);
                                _CurrentGameInfo.Game64BitClientPath = reader.Value;
                                continue;

                            case GameInfoRootNameInstallerArgs:
                                _CurrentGameInfo.InstallArgs = reader.ReadString();
                                continue;

                            case GameInfoRootNameCligateServer:
                                // Read steps from the section element onto its first child, and
                                // the loop then walks company elements until some other node
                                // appears. Example: with region 3, companies with id 1 and id 3
                                // are read, and only the second one's ip, port, programid and
                                // appid are kept.
                                reader.Read();
                                while (reader.IsStartElement(GameInfoElementNameCompany))
                                {
                                    reader.MoveToAttribute(GameInfoElementNameId);
                                    // Ids are compared as numbers, so "007" matches region 7, and
                                    // non-numeric text throws FormatException.
                                    if (Convert.ToUInt32(reader.Value) != _ServiceRegionId)
                                    {
                                        // A non-matching company is passed over by one Read, which
                                        // lands on the next sibling when company elements are
                                        // empty.
                                        reader.Read();
                                        continue;
                                    }
                                    reader.MoveToAttribute(GameInfoElementNameIp);
                                    _CurrentGameInfo.CliGateHost = reader.Value;
                                    reader.MoveToAttribute(GameInfoElementNamePort);
                                    // Port and program id must fit 0 to 65535; larger values throw
                                    // OverflowException.
                                    _CurrentGameInfo.CliGatePort = Convert.ToUInt16(reader.Value);
                                    reader.MoveToAttribute(GameInfoElementNameProgramid);
                                    _CurrentGameInfo.CliGateProgramId = Convert.ToUInt16(reader.Value);
                                    reader.MoveToAttribute(GameInfoElementNameAppid);
                                    _CurrentGameInfo.AppId = reader.Value;
                                    reader.Read();
                                }
                                // The outer loop's Read then moves past the node where the company
                                // loop stopped, normally the section's end tag.
                                continue;

                            case GameInfoRootNameApigateServer:
                                // Same walk as the cligate section, writing the ApiGate fields and
                                // also AppId.
                                reader.Read();
                                while (reader.IsStartElement(GameInfoElementNameCompany))
                                {
                                    reader.MoveToAttribute(GameInfoElementNameId);
                                    if (Convert.ToUInt32(reader.Value) != _ServiceRegionId)
                                    {
                                        reader.Read();
                                        continue;
                                    }
                                    reader.MoveToAttribute(GameInfoElementNameIp);
                                    _CurrentGameInfo.ApiGateHost = reader.Value;
                                    reader.MoveToAttribute(GameInfoElementNamePort);
                                    _CurrentGameInfo.ApiGatePort = Convert.ToUInt16(reader.Value);
                                    reader.MoveToAttribute(GameInfoElementNameProgramid);
                                    _CurrentGameInfo.ApiGateProgramId = Convert.ToUInt16(reader.Value);
                                    reader.MoveToAttribute(GameInfoElementNameAppid);
                                    _CurrentGameInfo.AppId = reader.Value;
                                    reader.Read();
                                }
                                continue;

                            case GameInfoRootNameLauncherService:
                                // The attribute is read, but nothing is stored for any value.
                                reader.MoveToAttribute(GameInfoElementNameUse);
                                if (reader.Value == GameInfoElementValueOn)
                                {
                                    // nothing todo, Only used in game's client 
                                }
                                continue;

                            case GameInfoRootNameNoDiffNoCompress:
                                reader.MoveToAttribute(GameInfoElementNameUse);
                                _CurrentGameInfo.IsNoDiffNoCompress = reader.Value == GameInfoElementValueOn;
                                continue;

                            case GameInfoRootNameTestControl:
                                // The three attributes are passed as raw strings;
                                // TestInfo.SetTestModeState decides what they mean.
                                reader.MoveToAttribute(GameInfoElementNameType);
                                var type = reader.Value;
                                reader.MoveToAttribute(GameInfoElementNameState);
                                var state = reader.Value;
                                reader.MoveToAttribute(GameInfoElementNameBadge);
                                var badge = reader.Value;
                                _CurrentGameInfo.TestInfo.SetTestModeState(type, state, badge);
                                continue;

                            case GameInfoElementNameNoRoleUrl:
                                reader.MoveToAttribute(GameInfoElementNameExternal);
                                // Only the exact text 1 marks the guide link as external; the
                                // element's text becomes GuideUrl.
                                _CurrentGameInfo.TestInfo.IsExternalLink = (reader.Value == "1");
                                _CurrentGameInfo.TestInfo.GuideUrl = reader.ReadString();
                                continue;

                            case GameInfoElementNameAlternativeRoleId:
                                {
                                    // int.Parse throws FormatException on non-numeric text; an id
                                    // already in the list is kept once.
                                    int roleId = int.Parse(reader.ReadString());
                                    if (_CurrentGameInfo.TestInfo.AlternativeRoleIds.Contains(roleId) == false)
                                        _CurrentGameInfo.TestInfo.AlternativeRoleIds.Add(roleId);
                                }
                                continue;

                            case GameInfoRootNameHotfix:
                                reader.MoveToAttribute(GameInfoElementNameVersion);
                                // A missing version attribute leaves Value empty or holding an
                                // earlier attribute, and Convert.ToInt32 of empty text throws
                                // FormatException.
                                _CurrentGameInfo.HotFixVersion = Convert.ToInt32(reader.Value);
                                continue;

                            case GameInfoRootNameGatheringPcinfo:
                                // use switches PC-info gathering, and gv gives its version number
                                // as an int.
                                reader.MoveToAttribute(GameInfoElementNameUse);
                                _CurrentGameInfo.IsGatheringPcInfo = reader.Value == GameInfoElementValueOn;
                                reader.MoveToAttribute(GameInfoElementNameGv);
                                _CurrentGameInfo.GatheringVersion = Convert.ToInt32(reader.Value);
                                continue;

                            case GameInfoRootNameGameServer:
                                // Moving to the next attribute has no lasting effect; the
                                // following Read leaves the element, and its info children are
                                // handled by the info case.
                                reader.MoveToNextAttribute();
                                continue;

                            case GameInfoElementNameInfo:
                                // Entries for other regions are skipped before any of their other
                                // attributes are read.
                                reader.MoveToAttribute(GameInfoElementNameCompanyId);
                                if (Convert.ToUInt32(reader.Value) != _ServiceRegionId)
                                {
                                    continue;
                                }
                                reader.MoveToAttribute(GameInfoElementNameInfoName);
                                var name = reader.Value;
                                reader.MoveToAttribute(GameInfoElementNameIp);
                                var ip = reader.Value;
                                reader.MoveToAttribute(GameInfoElementNamePort);
                                var port = reader.Value;
                                // Name, ip and port go in as strings; SetGameServerInfo decides
                                // how they are stored.
                                _CurrentGameInfo.GameServerInfo.SetGameServerInfo(name, ip, port);
                                reader.MoveToNextAttribute();
                                continue;

                            case GameInfoRootNameGameServerEx:
                                reader.MoveToNextAttribute();
                                continue;

                            case GameInfoElementNameLanguageArgument:
                                // use_only and format are recorded as attribute pairs, and
                                // infoType switches so the language elements that follow reach the
                                // default case as language codes.
                                reader.MoveToAttribute(GameInfoElementNameUseOnly);
                                var useOnly = reader.Value;
                                reader.MoveToAttribute(GameInfoElementNameFormat);
                                var format = reader.Value;
                                reader.MoveToFirstAttribute();
                                infoType = GameInfoKind.LanguageArgumentInfo;

                                if (_CurrentGameInfo.MapAttribute[infoType] == null)
                                    _CurrentGameInfo.MapAttribute[infoType] = new List<KeyValuePair<string, string>>();
                                // Repeated game_language_argument elements, or repeated fetches,
                                // append further pairs rather than replacing the earlier ones.
                                _CurrentGameInfo.MapAttribute[infoType].Add(new KeyValuePair<string, string>(GameInfoElementNameUseOnly, useOnly));
                                _CurrentGameInfo.MapAttribute[infoType].Add(new KeyValuePair<string, string>(GameInfoElementNameFormat, format));
                                continue;

                            case GameInfoRootNameRegion:
                                // Stored in a field rather than the GameInfo, for the region
                                // elements that follow.
                                reader.MoveToAttribute(GameInfoElementNameFormat);
                                _GameRegionFormat = reader.Value;
                                continue;

                            case GameInfoElementNameRegion:
                                // The name is lower-cased before
                                // GetValueFromDescription<GameRegionCode> maps it; value and appid
                                // are kept as text together with the current region format.
                                reader.MoveToAttribute(GameInfoElementNameInfoName);
                                var regionInfoName = reader.Value;
                                reader.MoveToAttribute(GameInfoElementNameValue);
                                var regionValue = reader.Value;
                                reader.MoveToAttribute(GameInfoElementNameAppid);
                                var appId = reader.Value;
                                // When GameRegions is null the region is read but dropped.
                                if (_CurrentGameInfo.GameRegions != null)
                                {
                                    // Each region element appends a new GameRegion; nothing
                                    // removes entries, so a repeated fetch lists regions again.
                                    _CurrentGameInfo.GameRegions.Add(new GameRegion
                                    {
                                        Code = regionInfoName.ToLower().GetValueFromDescription<GameRegionCode>(),
                                        ClassicRegionCode = regionValue,
                                        GameAppId = appId,
                                        GameArgumentFormat = _GameRegionFormat
                                    });
                                }
                                continue;

                            case GameInfoRootNameSteamInfo:
                                reader.MoveToAttribute(GameInfoElementNameAppid);
                                _CurrentGameInfo.SteamAppId = reader.Value;
                                continue;

                            case GameInfoRootNameServiceEnable:
                                reader.MoveToAttribute(GameInfoElementNameUse);
                                _CurrentGameInfo.ServiceEnable = reader.Value == GameInfoElementValueOn;
                                continue;

                            case GameInfoRootNameWebUpdate:
                                reader.MoveToAttribute(GameInfoElementNameUse);
                                _CurrentGameInfo.WebUpdating = reader.Value == GameInfoElementValueOn;
                                continue;

                            case GameInfoElementNameMailTemplate:
                                // Only changes infoType; the template's child elements then land
                                // in MapInfo[MailTemplate] through the default case.
                                infoType = GameInfoKind.MailTemplate;
                                continue;

                            case GameInfoRootNameGameLanguagePak:
                                // Switches to the language-pack kind and records its type
                                // attribute as a pair; the pack's children then go to
                                // MapInfo[LanguagePakInfo].
                                infoType = GameInfoKind.LanguagePakInfo;
                                if (_CurrentGameInfo.MapAttribute[infoType] == null)
                                    _CurrentGameInfo.MapAttribute[infoType] = new List<KeyValuePair<string, string>>();
                                reader.MoveToAttribute(GameInfoElementNameType);
                                var langpakType = reader.Value;
                                _CurrentGameInfo.MapAttribute[infoType].Add(new KeyValuePair<string, string>(GameInfoElementNameType, langpakType));
                                continue;

                            case GameInfoRootNameGamePostPage:
                                // Switches to the post-page kind for the elements that follow in
                                // this branch.
                                infoType = GameInfoKind.GamePostPage;
                                continue;

                            case GameInfoRootNameGameLevelUpdate:
                                // Records use, total and format as attribute pairs for the
                                // level-update kind, in that order, and routes following elements
                                // there.
                                infoType = GameInfoKind.LevelUpdateInfo;
                                if (_CurrentGameInfo.MapAttribute[infoType] == null)
                                    _CurrentGameInfo.MapAttribute[infoType] = new List<KeyValuePair<string, string>>();
                                reader.MoveToAttribute(GameInfoElementNameUse);
                                var levelUpdateUse = reader.Value;
                                _CurrentGameInfo.MapAttribute[infoType].Add(new KeyValuePair<string, string>(GameInfoElementNameUse, levelUpdateUse));
                                reader.MoveToAttribute(GameInfoElementNameTotal);
                                var levelUpdateTotal = reader.Value;
                                _CurrentGameInfo.MapAttribute[infoType].Add(new KeyValuePair<string, string>(GameInfoElementNameTotal, levelUpdateTotal));
                                reader.MoveToAttribute(GameInfoElementNameFormat);
                                var levelUpdateFormat = reader.Value;
                                _CurrentGameInfo.MapAttribute[infoType].Add(new KeyValuePair<string, string>(GameInfoElementNameFormat, levelUpdateFormat));
                                continue;

                            #endregion

                            // Any element name not listed above lands here and is stored under the
                            // current kind; the list for that kind is created on first use, even
                            // for language arguments, which never add to it.
                            default:
                                // make argument info
                                if (_CurrentGameInfo.MapInfo[infoType] == null)
                                    _CurrentGameInfo.MapInfo[infoType] = new List<KeyValuePair<string, string>>();
                                // The pair is built before deciding where it goes; ReadString
                                // moves the reader to the end tag of a non-empty element.
                                var mapValue = new KeyValuePair<string, string>(reader.Name, reader.ReadString());
                                // Language-argument elements are named after a language code: an
                                // element whose name equals a language's Code adds that language
                                // with the element text as AlternativeCode, and names matching no
                                // language are dropped.
                                if (infoType == GameInfoKind.LanguageArgumentInfo)
                                {
                                    // The match is exact and case-sensitive, against every
                                    // language AppLanguages lists.
                                    var language = AppLanguages.GetAllLanguages().FirstOrDefault(x => x.Code == mapValue.Key);
                                    if (language != null)
                                    {
                                        _CurrentGameInfo.AddLanguage(new GameLanguage(language) { AlternativeCode = mapValue.Value });
                                    }
                                }
                                else
                                {
                                    // Other kinds keep every name/text pair, duplicates included,
                                    // in document order.
                                    _CurrentGameInfo.MapInfo[infoType].Add(mapValue);
                                }
                                continue;
                        }
                    }
                // Closes the reader after the last node; the using block disposes it again.
                reader?.Close();
            }
        }

        /// <summary>
        /// Gaming 서버와 연결을 끊는다. 실패시 예외
        /// </summary>
        private void Disconnect()
        {
            // Cleared first, so the request loop stops and waiting GetGameAsync calls fail even if
            // the shutdown below throws.
            _Connected = false;
            if (_Socket != null)
            {
                try
                {
                    // Shutdown on a socket that is no longer connected throws SocketException,
                    // which is rethrown below after finally has closed the socket.
                    _Socket.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException)
                {
                    // The new exception carries no error code from the original one.
                    throw new SocketException();
                }
                catch (ObjectDisposedException)
                {
                    throw new ObjectDisposedException(null);
                }
                finally
                {
                    // Runs whether or not Shutdown failed, so the socket is closed and the field
                    // nulled in every case; a second Disconnect then only clears the flag.
                    _Socket.Close();
                    _Socket = null;
                }
            }
        }


        /// <summary>
        /// The request loop's sender for VersionInfoReleaseRequest; same request and reply handling
        /// as GetVersionInfoRequest.
        /// </summary>
        private bool GetVersionInfoReleaseRequest(string gameId)
        {
            var request = new VersionInfoReleaseRequest()
            {
                GameId = gameId
            };

            var pack = PacketPack.Factory<VersionInfoReleaseRequest>(
                (ushort)WelvelioLuacherToUpdateServerCommands.VersionInfoReleaseRequest,
                request);

            byte[] sendBuffer = Serialize(pack);

            return SocketSendReceive(sendBuffer);
        }

        #endregion

        /// <summary>
        /// Performs one blocking exchange: send the whole frame, receive one reply, decode it and
        /// apply it through Process. False comes only from a null async result or a socket nulled
        /// by Disconnect during the receive; every exception is logged and rethrown.
        /// </summary>
        bool SocketSendReceive(byte[] sendBuffer)
        {
            try
            {
                // Socket.Connected reports the state as of the last operation, so a dropped peer
                // may only be noticed when a send or receive fails.
                if (_Socket == null || _Socket.Connected == false)
                {
                    // A failed reconnect throws, which ends the request loop through the catch.
                    if (!Connect())
                    {
                        throw new SocketException((int)SocketError.NotConnected);
                    }
                }

                // No callback is given; the call waits on the result's handle instead.
                var result = _Socket.BeginSend(sendBuffer, 0, sendBuffer.Length, SocketFlags.None, null, null);
                if (result == null)
                {
                    return false;
                }

                // No timeout: the thread waits until the send completes or fails.
                result.AsyncWaitHandle.WaitOne();

                // EndSend rethrows any send error, which reaches the catch below.
                _Socket.EndSend(result);

                result.AsyncWaitHandle.Close();

                // The buffer holds the largest frame the 2-byte size can give.
                var receiveBuffer = new byte[ushort.MaxValue];
                // One receive of up to the full buffer; the reply may still arrive in several
                // pieces, handled by the loop below.
                var receiveResult = _Socket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, null, null);
                if (receiveResult == null)
                {
                    return false;
                }

                // Waits without a timeout, until data arrives, the peer closes, or Disconnect
                // closes the socket.
                receiveResult.AsyncWaitHandle.WaitOne();

                // Disconnect on another thread may have nulled the field while this thread waited.
                if (_Socket == null)
                {
                    return false;
                }

                // EndReceive returns 0 when the peer has closed the connection, which skips the
                // read-more loop.
                int receivebyte = _Socket.EndReceive(receiveResult);

                receiveResult.AsyncWaitHandle.Close();

                // A reply split across TCP segments is read on until the frame has the size its
                // first two bytes give, or the peer closes.
                int received = receivebyte;
                // Example: the size field says 300 and the first receive gave 120, so Receive is
                // called at offset 120 with room for 65415 bytes; when 180 more arrive the count
                // reaches 300 and the loop stops.
                while (received > 0 && (receivebyte < 2 || receivebyte < BitConverter.ToUInt16(receiveBuffer, 0)))
                {
                    // Each extra Receive blocks until more data arrives or the peer closes; a 0
                    // result ends the loop with whatever was gathered.
                    received = _Socket.Receive(receiveBuffer, receivebyte, receiveBuffer.Length - receivebyte, SocketFlags.None);
                    receivebyte += received;
                }

                // Deserialize receives the total byte count gathered, not the size field.
                var rpack = Deserialize(receiveBuffer, receivebyte);

                // Replies are applied on the request loop's thread, while callers of GetGameAsync
                // read the GameInfo only after their own requests are Completed.
                Process(rpack);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                // Rethrown so the request loop's task ends faulted and its continuation runs
                // Disconnect.
                throw;
            }

            return true;
        }

        /// <summary>
        /// Sends the same GameInfoLanguageRequest as GetGameInfoLanguageRequest, with identical
        /// reply handling.
        /// </summary>
        private bool GetLanguage(string gameId)
        {
            var request = new GameInfoLanguageRequest()
            {
                GameId = gameId
            };

            var pack = PacketPack.Factory<GameInfoLanguageRequest>(
                (ushort)WelvelioLuacherToUpdateServerCommands.GameInfoLanguageRequest,
                request);

            byte[] sendBuffer = Serialize(pack);

            return SocketSendReceive(sendBuffer);
        }

        #region Public

        /// <summary>
        /// Runs the whole fetch on a task: make sure a connection and request loop exist, queue
        /// this call's nine requests, wait for them, then remove them. Several calls may wait at
        /// once; their requests share the queue and are answered in the order they were added. Ends
        /// with OperationCanceledException on cancellation and SocketException when the connection
        /// cannot be made or is lost.
        /// </summary>
        public Task<GameInfo> GetGameAsync(string gameId, CancellationToken token, UpdateInfoType infoType) 
        { 
            // Passing the token to StartNew means a token cancelled before the task starts cancels
            // it without running the body.
            return new TaskFactory<GameInfo>().StartNew(() => 
            { 
                // Calls made at once connect one after the other, so a stream has one socket and one
                // request loop.
                lock (Requests)
                {
                    if (_Socket == null || _Socket.Connected == false) 
                    { 
                        // A new connection gets the loop that carries out the queued requests, on a
                        // thread of its own so that left-over requests are not sent under this lock.
                        // An exception in the loop ends it and closes the connection.
                        if (!Connect())
                        {
                            // Error code -1 marks a failed first connect here, unlike the
                            // NotConnected code used once the loop has stopped.
                            throw new SocketException(-1);
                        }
                        Task.Run(ProcessRequestService).ContinueWith(t => Disconnect(), TaskContinuationOptions.OnlyOnFaulted);
                    } 
                }
  
                // Every call on this stream returns the same object, so calls for different game
                // ids overwrite each other's fields in it.
                var gameInfo = _CurrentGameInfo; 
                // One Guid per call lets the final cleanup remove only this call's items from the
                // shared list.
                var uuid = Guid.NewGuid(); 
 
                // The list order is the order the loop sends them, since it always takes the first
                // unfinished item: launch info first, forward version info last.
                var list = new List<US4Request> 
                { 
                    new US4Request { Command = WelvelioLuacherToUpdateServerCommands.GameInfoLauncherRequest, GameId = gameId , Guid = uuid }, 
                    new US4Request { Command = WelvelioLuacherToUpdateServerCommands.ServiceInfoDisplayRequest, GameId = gameId, Guid = uuid }, 
                    new US4Request { Command = WelvelioLuacherToUpdateServerCommands.CompanyInfoRequest, GameId = gameId, Guid = uuid }, 
                    new US4Request { Command = WelvelioLuacherToUpdateServerCommands.GameInfoUpdateRequest, GameId = gameId, Guid = uuid }, 
                    new US4Request { Command = WelvelioLuacherToUpdateServerCommands.GameInfoExeEnableRequest, GameId = gameId, Guid = uuid }, 
                    new US4Request { Command = WelvelioLuacherToUpdateServerCommands.VersionInfoReleaseRequest, GameId = gameId, Guid = uuid }, 
                    new US4Request { Command = WelvelioLuacherToUpdateServerCommands.GameInfoLanguageRequest, GameId = gameId, Guid = uuid }, 
                    new US4Request { Command = WelvelioLuacherToUpdateServerCommands.GameInfoLevelUpdateRequest, GameId = gameId, Guid = uuid }, 
                    new US4Request { Command = WelvelioLuacherToUpdateServerCommands.VersionInfoForwardRequest, GameId = gameId, Guid = uuid }, 
                }; 
 
                // List<T> is not thread-safe, and the request loop reads this list from another
                // thread, so it is changed under its lock.
                lock (Requests)
                {
                    Requests.AddRange(list); 
                }
 
                // Only this call's requests are waited for.
                while (list.All(p => p.Completed) == false) 
                { 
                    // Cancelling leaves this call's requests in Requests, where the loop still
                    // sends them; they are not removed, since removal happens only after a full
                    // wait.
                    if (token.IsCancellationRequested) 
                    { 
                        token.ThrowIfCancellationRequested(); 
                    } 

                    // The request loop has ended, on an error or on Close, with requests of this
                    // call left undone.
                    if (_Connected == false)
                    {
                        throw new SocketException((int)SocketError.NotConnected);
                    }
 
                    // Polls every 100 ms for the loop's Completed flags.
                    Thread.Sleep(100); 
                } 
 
                lock (Requests)
                {
                    // Only finished items of this Guid are removed; at this point all of them are
                    // finished.
                    var removeItems = Requests.Where(p => p.Guid == uuid && p.Completed).ToList(); 
                    Requests.RemoveAll(p => removeItems.Contains(p)); 
                }
 
                // The GameInfo is returned as filled by all replies processed so far, including
                // those of other calls.
                return gameInfo ?? new GameInfo(); 
 
            }, token); 
        }

        /// <summary>
        /// This drains Requests one item at a time while _Connected is true. An exception from a
        /// send or a reply ends the loop and faults its task, and GetGameAsync then disconnects.
        /// </summary>
        async Task ProcessRequestService()
        {
            // Stops once _Connected is false, which Disconnect sets; a request already being sent
            // finishes or fails first.
            while (_Connected)
            {
                // With nothing queued and no live socket the loop ends; with nothing queued but
                // still connected it keeps idling, so a connected stream keeps this loop alive
                // until Close.
                if(Requests.Count == 0)
                {
                    if(_Socket == null || _Socket.Connected == false)
                    {
                        Logger.Instance.Info("Requests is 0");
                        // Breaking here leaves _Connected as it is; the next GetGameAsync sees no
                        // live socket, reconnects and starts a fresh loop.
                        break;
                    }
                }
              
                // GetGameAsync changes the list from other threads, so it is read from a copy taken
                // under its lock.
                US4Request[] queue;
                lock (Requests)
                {
                    // The snapshot is taken under the lock, but Completed is set on the original
                    // objects, which GetGameAsync polls.
                    queue = Requests.ToArray();
                }
                if (queue.Any(p => p.Completed == false))
                {
                    // The earliest unfinished item across all calls is sent, so requests go out
                    // strictly in the order they were queued.
                    var req = queue.FirstOrDefault(p => p.Completed == false);
                    if (req != null)
                    {
                        Logger.Instance.Info($"{req.Command} {req.GameId} : start");
                        // Each case blocks this thread for a full send and reply before the next
                        // item is looked at.
                        switch (req.Command)
                        {
                            case WelvelioLuacherToUpdateServerCommands.GameInfoLauncherRequest:
                                GetGameInfoLauncherRequest(req.GameId);
                                // Completed is set whatever the send method returned, so false
                                // still counts as done; only an exception stops the loop, leaving
                                // the item unfinished.
                                req.Completed = true;
                                break;
                            case WelvelioLuacherToUpdateServerCommands.ServiceInfoDisplayRequest:
                                GetServiceInfoDisplayRequest(req.GameId);
                                req.Completed = true;
                                break;
                            case WelvelioLuacherToUpdateServerCommands.CompanyInfoRequest:
                                GetCompanyInfoResuest(req.GameId);
                                req.Completed = true;
                                break;
                            case WelvelioLuacherToUpdateServerCommands.GameInfoLanguageRequest:
                                GetGameInfoLanguageRequest(req.GameId);
                                req.Completed = true;
                                break;
                            case WelvelioLuacherToUpdateServerCommands.GameInfoExeEnableRequest:
                                GetGameInfoExeEnableRequest(req.GameId);
                                req.Completed = true;
                                break;
                            case WelvelioLuacherToUpdateServerCommands.GameInfoUpdateRequest:
                                GetGameInfoUpdateRequest(req.GameId);
                                req.Completed = true;
                                break;
                            case WelvelioLuacherToUpdateServerCommands.VersionInfoReleaseRequest:
                                GetVersionInfoReleaseRequest(req.GameId);
                                req.Completed = true;
                                break;
                            case WelvelioLuacherToUpdateServerCommands.GameInfoLevelUpdateRequest:
                                GetGameInfoLevelUpdateRequest(req.GameId);
                                req.Completed = true;
                                break;
                            case WelvelioLuacherToUpdateServerCommands.VersionInfoForwardRequest:
                                GetVersionInfoForwardRequest(req.GameId);
                                req.Completed = true;
                                break;
                            default:
                                Logger.Instance.Info($"{req.Command} {req.GameId} : default...");
                                break;
                        }
                        Logger.Instance.Info($"{req.Command} {req.GameId} : completed");
                    }
                    
                }
                else
                {
                    // Idle wait between checks when every queued item is finished.
                    await Task.Delay(100);
                }
            }
        }

        #endregion

        /// <summary>
        /// Ends the stream: clears _Connected so the loop stops and waiting GetGameAsync calls
        /// throw NotConnected; a failed shutdown throws to the caller after the socket is closed. A
        /// later GetGameAsync reconnects and starts a new loop.
        /// </summary>
        public void Close()
        {
            Disconnect();
        }
    }
}

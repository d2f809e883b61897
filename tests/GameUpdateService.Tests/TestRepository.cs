/*
 * These helpers build a patch repository in a temp folder and serve it over HTTP on a loopback
 * port for the updater tests. RepoFile describes one file of a version. AddVersion writes each
 * file LZMA-compressed, optionally split into parts or paired with an xdelta3 delta, together with
 * the version's FileInfoMap and PatchFileInfo maps. Install lays out a version as if an update had
 * installed it; it reads the map stored by AddVersion, so the version must be added first. Run
 * starts an updater action and waits on its status events. The external xz and xdelta3 tools must
 * be on the path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gaffeine.Data;
using Gaffeine.Data.Models.Games;
using GameUpdateService.Updaters;
using UpdateServer;
using Xunit;

namespace GameUpdateService.Tests
{
    /// <summary>
    /// A file of a repository version.
    /// </summary>
    internal sealed class RepoFile
    {
        /// <summary>
        /// The text is stored as its UTF-8 bytes; files default to level 1.
        /// </summary>
        public RepoFile(string name, string content, int level = 1)
            : this(name, Encoding.UTF8.GetBytes(content), level)
        {
        }

        public RepoFile(string name, byte[] data, int level = 1)
        {
            Name = name;
            Data = data;
            Level = level;
        }

        public string Name { get; }

        public byte[] Data { get; }

        public int Level { get; }

        /// <summary>
        /// The content a delta patches from (HalfOfGarlic entry); null for a whole file.
        /// </summary>
        public string DeltaFrom { get; set; }

        /// <summary>
        /// What the delta gives, when it is stale; the file's own content otherwise.
        /// </summary>
        public string DeltaTo { get; set; }

        /// <summary>
        /// The PatchFileInfo UpdateType of a whole file.
        /// </summary>
        public string Type { get; set; } = "Plain";

        /// <summary>
        /// The number of parts the compressed file is split into.
        /// </summary>
        public int Parts { get; set; } = 1;
    }

    /// <summary>
    /// A temp folder with a stand-in patch repository served over HTTP on 127.0.0.1
    /// (&lt;repo&gt;/&lt;GameId&gt;/&lt;v&gt;/Patch/...) and an install folder.
    /// </summary>
    internal sealed class TestRepository : IDisposable
    {
        private readonly RepositoryServer _Server;
        private readonly Dictionary<int, string> _FileInfoMaps = new Dictionary<int, string>();

        public TestRepository()
        {
            // Root holds repo/ (served) and install/ (the game folder) side by side, and Dispose
            // deletes it.
            Root = Path.Combine(Path.GetTempPath(), "us4-" + Guid.NewGuid().ToString("N"));
            // "G" followed by the first 8 hex digits of a Guid.
            GameId = "G" + Guid.NewGuid().ToString("N").Substring(0, 8);
            InstallPath = Path.Combine(Root, "install");
            Directory.CreateDirectory(Path.Combine(Root, "repo"));

            // Port 0 makes the system pick a free port. The listener is stopped again so that
            // RepositoryServer can bind to that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _Server = new RepositoryServer(Path.Combine(Root, "repo"), $"http://127.0.0.1:{port}/");
            _Server.Start();
            // Host and port only, with no scheme; NewGame uses it as RepositoryUrl.
            Address = $"127.0.0.1:{port}";
        }

        public string Root { get; }

        public string GameId { get; }

        public string InstallPath { get; }

        public string Address { get; }

        public string PatchFolder(int version) => Path.Combine(Root, "repo", GameId, version.ToString(), "Patch");

        /// <summary>
        /// Backslashes become forward slashes, so "Bin\\Game.dll" resolves to install/Bin/Game.dll
        /// on every file system.
        /// </summary>
        public string Installed(string name) => Path.Combine(InstallPath, name.Replace('\\', '/'));

        public Game NewGame(int globalVersion) => new Game
        {
            GameId = GameId,
            RepositoryUrl = Address,
            GlobalVersion = globalVersion,
            InstallPath = InstallPath
        };

        /// <summary>
        /// Writes version <paramref name="version"/>: its files and both maps, LZMA-compressed.
        /// </summary>
        public void AddVersion(int version, params RepoFile[] files)
        {
            var patch = PatchFolder(version);
            var fileInfoMap = new StringBuilder();
            var patchFileInfo = new StringBuilder();
            foreach (var file in files)
            {
                // FileInfoMap line: name, uncompressed length, SHA-1, level, separated by tabs and
                // ended by LF.
                fileInfoMap.Append($"{file.Name}\t{file.Data.Length}\t{Sha1(file.Data)}\t{file.Level}\n");
                // The file is LZMA-compressed despite the .zip name, and the hash and length below
                // are those of the compressed bytes.
                var zip = Compress(file.Data, Path.Combine(patch, file.Name + ".zip"));
                var type = file.DeltaFrom == null ? file.Type : "HalfOfGarlic";
                // PatchFileInfo line: name, compressed length, hash, update type and part count.
                // Multi-part files then add a size and hash for each part.
                patchFileInfo.Append($"{file.Name}\t{zip.Length}\t{Sha1(zip)}\t{type}\t{file.Parts}");
                // Single-part files write no .zNN pieces.
                for (int part = 1; file.Parts > 1 && part <= file.Parts; part++)
                {
                    // Every part takes Length/Parts bytes and the last also takes the remainder.
                    // For 101 bytes in 2 parts, part 1 holds bytes 0–49 and part 2 holds 51 bytes
                    // from offset 50.
                    var size = zip.Length / file.Parts + (part == file.Parts ? zip.Length % file.Parts : 0);
                    var bytes = zip.Skip(zip.Length / file.Parts * (part - 1)).Take(size).ToArray();
                    File.WriteAllBytes(Path.Combine(patch, $"{file.Name}.z{part:D2}"), bytes);
                    patchFileInfo.Append($"\t{bytes.Length}\t{Sha1(bytes)}");
                }

                patchFileInfo.Append("\n");
                if (file.DeltaFrom != null)
                {
                    // The delta goes from DeltaFrom to DeltaTo, or to the file's own text. It is
                    // compressed as name.dlt.zip and listed on its own line as name.dlt with type
                    // None and one part.
                    var delta = Compress(Delta(file.DeltaFrom, file.DeltaTo ?? Encoding.UTF8.GetString(file.Data)), Path.Combine(patch, file.Name + ".dlt.zip"));
                    patchFileInfo.Append($"{file.Name}.dlt\t{delta.Length}\t{Sha1(delta)}\tNone\t1\n");
                }
            }

            // The raw map is kept for Install, which writes it uncompressed as the local map.
            _FileInfoMaps[version] = fileInfoMap.ToString();
            Compress(Encoding.UTF8.GetBytes(fileInfoMap.ToString()), Path.Combine(patch, $"FileInfoMap_{GameId}_{version}.dat.zip"));
            Compress(Encoding.UTF8.GetBytes(patchFileInfo.ToString()), Path.Combine(patch, $"PatchFileInfo_{GameId}_{version}.dat.zip"));
        }

        /// <summary>
        /// Installs <paramref name="version"/>'s files as an update left them: the files, the
        /// version file (with <paramref name="versionInfo"/>'s extra lines) and the local map.
        /// </summary>
        public void Install(int version, RepoFile[] files, string versionInfo = "")
        {
            // Files are written uncompressed, exactly as the version holds them.
            foreach (var file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Installed(file.Name)));
                File.WriteAllBytes(Installed(file.Name), file.Data);
            }

            File.WriteAllText(Path.Combine(InstallPath, $"VersionInfo_{GameId}.ini"), $"[VersionInfo]\nGlobalVersion={version}\n{versionInfo}");
            // The Dictionary indexer throws KeyNotFoundException for a version that was never
            // added.
            File.WriteAllText(Path.Combine(InstallPath, $"FileInfoMap_{GameId}.dat"), _FileInfoMaps[version]);
        }

        public string VersionInfo(string key)
        {
            // Takes the first "key=" line; for "GlobalVersion=3" it returns "3", and null when the
            // key is missing.
            var line = File.ReadAllLines(Path.Combine(InstallPath, $"VersionInfo_{GameId}.ini")).FirstOrDefault(x => x.StartsWith(key + "="));
            return line?.Substring(key.Length + 1);
        }

        /// <summary>
        /// Runs <paramref name="action"/> and waits (bounded) for a status <paramref name="until"/>
        /// accepts, by default completed or an error; returns every status seen. An error fails
        /// the run unless <paramref name="errors"/> is given to collect them.
        /// </summary>
        public static List<StatusChangedArgs> Run(GameUpdaterBase updater, Func<Task> action, Func<StatusChangedArgs, bool> until = null, List<string> errors = null)
        {
            until = until ?? (e => e.Status == UpdaterStatus.completed || e.SubStatus == UpdaterSubStatus.Error);
            var seen = new List<StatusChangedArgs>();
            // Recorded before errors is replaced with a fresh list.
            var errorsExpected = errors != null;
            errors = errors ?? new List<string>();
            using (var done = new ManualResetEventSlim())
            {
                // Every status is kept, and done is set as soon as any status passes until, which
                // is not necessarily the last status.
                EventHandler<StatusChangedArgs> onStatus = (s, e) =>
                {
                    lock (seen)
                    {
                        seen.Add(e);
                    }

                    if (until(e))
                    {
                        done.Set();
                    }
                };
                EventHandler<ErrorData> onError = (s, e) => errors.Add($"{e.ErrorCode} {e.ErrorDetailMsg}");
                updater.StatusChanged += onStatus;
                updater.ErrorDataEvent += onError;
                try
                {
                    // Task.Wait rethrows a faulted action as an AggregateException. The action may
                    // return before the run ends, so the status wait follows.
                    Assert.True(action().Wait(TimeSpan.FromSeconds(30)), "action timed out");
                    var finished = done.Wait(TimeSpan.FromSeconds(45));
                    lock (seen)
                    {
                        // Passes only when an accepting status came and either no error was
                        // reported or errors were expected.
                        Assert.True(finished && (errorsExpected || errors.Count == 0), $"errors: {string.Join("; ", errors)}; statuses: {string.Join(", ", seen.Select(x => $"{x.Status}/{x.SubStatus}"))}");
                        return seen.ToList();
                    }
                }
                finally
                {
                    // Handlers are removed, so a later Run on the same updater does not feed this
                    // call's lists.
                    updater.StatusChanged -= onStatus;
                    updater.ErrorDataEvent -= onError;
                }
            }
        }

        private static string Sha1(byte[] data)
        {
            using (var sha1 = SHA1.Create())
            {
                // Uppercase hex: BitConverter.ToString output with its dashes removed.
                return BitConverter.ToString(sha1.ComputeHash(data)).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Writes <paramref name="data"/> LZMA-compressed to <paramref name="path"/>; returns the compressed bytes.
        /// </summary>
        private byte[] Compress(byte[] data, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A random name under Root keeps concurrent compressions apart.
            var source = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(source, data);
            // xz compresses in place, leaving source.lzma and removing source; -f forces
            // overwriting.
            Execute("xz", $"--format=lzma -f \"{source}\"");
            File.Move(source + ".lzma", path);
            return File.ReadAllBytes(path);
        }

        private byte[] Delta(string from, string to)
        {
            var name = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            File.WriteAllText(name + ".old", from);
            File.WriteAllText(name + ".new", to);
            // -e encodes, -S none turns off secondary compression, and -s names the source the
            // delta applies to.
            Execute("xdelta3", $"-e -S none -s \"{name}.old\" \"{name}.new\" \"{name}.dlt\"");
            return File.ReadAllBytes(name + ".dlt");
        }

        private static void Execute(string program, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
            {
                // Fails when the tool runs longer than 30 s or exits with a non-zero code.
                Assert.True(process.WaitForExit(30000) && process.ExitCode == 0, $"{program} {arguments} failed");
            }
        }

        public void Dispose()
        {
            // The server is stopped before its folder is deleted.
            _Server.Dispose();
            try
            {
                // Cleanup errors are ignored so they cannot mask the test's result.
                Directory.Delete(Root, true);
            }
            catch (Exception)
            {
            }
        }
    }
}

// Stand-in for the update server: the info protocol on TCP port 27500 and the patch repository over HTTP.
using System;
using System.IO;
using System.Threading;

namespace UpdateServer
{
    internal static class Program
    {
        private const string DefaultHost = "127.0.0.1";
        private const int DefaultHttpPort = 27580;

        /// <summary>
        /// UpdateServer.exe &lt;dataFolder&gt; [host] [httpPort]: serves the games' settings files of the
        /// data folder on host:27500 and its "repository" folder at http://host:httpPort/ until killed.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: UpdateServer.exe <dataFolder> [host] [httpPort]");
                return 1;
            }

            var dataFolder = Path.GetFullPath(args[0]);
            var host = args.Length > 1 ? args[1] : DefaultHost;
            var httpPort = args.Length > 2 ? int.Parse(args[2]) : DefaultHttpPort;
            var repository = Path.Combine(dataFolder, "repository");

            var infoServer = new InfoServer(dataFolder, host);
            var repositoryServer = new RepositoryServer(repository, $"http://{host}:{httpPort}/");
            infoServer.Start();
            repositoryServer.Start();

            Console.WriteLine($"Update server: info on {host}:{InfoServer.Port} from {dataFolder}, repository at http://{host}:{httpPort}/ from {repository}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}

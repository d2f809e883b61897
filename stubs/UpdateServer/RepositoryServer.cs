// Stand-in for the update server's patch repository: serves the files of a folder over HTTP
// (GET and HEAD, Content-Length, a "bytes=N-" Range for resumed downloads).
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace UpdateServer
{
    public class RepositoryServer : IDisposable
    {
        private readonly HttpListener _Listener = new HttpListener();
        private readonly string _Root;

        /// <param name="root">The folder served as the repository's root.</param>
        /// <param name="prefix">The listener prefix, for example http://127.0.0.1:27580/</param>
        public RepositoryServer(string root, string prefix)
        {
            _Root = Path.GetFullPath(root);
            _Listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            _Listener.Start();
            Task.Run(async () =>
            {
                while (_Listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _Listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    var _ = Task.Run(() => Serve(context));
                }
            });
        }

        private void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
                var path = Path.Combine(_Root, relative);
                if (!File.Exists(path))
                {
                    response.StatusCode = 404;
                    return;
                }

                using (var file = File.OpenRead(path))
                {
                    long offset = 0;
                    var range = context.Request.Headers["Range"];
                    if (range != null && range.StartsWith("bytes=") && range.EndsWith("-"))
                    {
                        offset = Math.Min(long.Parse(range.Substring(6, range.Length - 7)), file.Length);
                        response.StatusCode = 206;
                        response.AddHeader("Content-Range", $"bytes {offset}-{file.Length - 1}/{file.Length}");
                    }

                    response.ContentLength64 = file.Length - offset;
                    if (context.Request.HttpMethod == "HEAD")
                    {
                        return;
                    }

                    file.Seek(offset, SeekOrigin.Begin);
                    file.CopyTo(response.OutputStream);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        public void Dispose()
        {
            _Listener.Close();
        }
    }
}

/*
 * Fetches file sizes and downloads files over HTTP, and every request comes from
 * CreateHttpWebRequest so all share one timeout. GetFileTotalSize collects sizes through
 * GetContentLengthFromUrlAsync. DownloadFileByHttpWebRequest calls the same method to decide
 * whether a local file is already complete or can be resumed with a range request. Downloads make
 * up to three attempts, report byte deltas through DownloadProgressChanged and wrap a final
 * failure in FileDownloadWriteException with the endpoint, status and each attempt's message.
 * GetHashValueFileByHttpWebRequest downloads to a temporary file, hashes it, deletes it and
 * returns null on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using GameUpdateService.Exceptions;
using NCLog;

namespace GameUpdateService.Helpers
{
    public class HttpWebRequester
    {
        #region Fields

        /// <summary>
        /// In milliseconds, so ten minutes per request.
        /// </summary>
        private const Int32 RequestTimeout = 600000;

        private const Int32 DownloadFileRetryCount = 2;

        /// <summary>
        /// Total attempts, the first included, before DownloadFileByHttpWebRequest lets the last
        /// error escape.
        /// </summary>
        private readonly Int32 _downloadFileTryLimit = 3;

        #endregion Fields

        #region Delegates and Events

        /// <summary>
        /// The argument is a byte delta, not a running total: resumed bytes are reported once, then
        /// each chunk's size; bytes a restarted download drops are taken back as a negative delta.
        /// </summary>
        public delegate void DownloadProgressDelegate(long downloadSize);

        public event DownloadProgressDelegate DownloadProgressChanged;

        #endregion Delegates and Events

        /// <summary>
        /// Looks up sizes one URL at a time, keyed by URL. Null URLs are skipped, and a repeated
        /// URL is looked up again with its later value kept. A size is -1 when the server sends no
        /// length. Any error, cancellation included, is logged and gives null rather than a partial
        /// result; a null list gives an empty dictionary.
        /// </summary>
        public async Task<Dictionary<string, long>> GetFileTotalSize(IList<string> urls, CancellationToken token)
        {
            var fileSizeDictionary = new Dictionary<string, long>();
            if (urls == null)
            {
                return fileSizeDictionary;
            }

            try
            {
                foreach (var url in urls)
                {
                    if (url == null)
                    {
                        continue;
                    }

                    if (!fileSizeDictionary.ContainsKey(url))
                    {
                        fileSizeDictionary.Add(
                            url,
                            await Task.Run(() => GetContentLengthFromUrlAsync(url)));
                    }
                    else
                    {
                        fileSizeDictionary[url] = await Task.Run(() => GetContentLengthFromUrlAsync(url));
                    }

                    // Cancellation is checked only after each lookup finishes, so a lookup already
                    // in progress is not interrupted.
                    if (token.IsCancellationRequested)
                    {
                        token.ThrowIfCancellationRequested();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                return null;
            }

            return fileSizeDictionary;
        }

        /// <summary>
        /// Sends a default GET, reads only the Content-Length (-1 when absent) and disposes the
        /// response unread; errors are logged and rethrown to the caller.
        /// </summary>
        public async Task<long> GetContentLengthFromUrlAsync(string url)
        {
            long contentLength = 0;
            try
            {
                using (var response = await CreateHttpWebRequest(url).GetResponseAsync())
                {
                    contentLength = ((HttpWebResponse)response).ContentLength;
                }
            }
            catch (WebException e)
            {
                Logger.Instance.Error(e);
                throw;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                throw;
            }

            return contentLength;
        }

        private HttpWebRequest CreateHttpWebRequest(string url)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Timeout = RequestTimeout;

            return webRequest;
        }

        /// <summary>
        /// Brings downloadFilePath up to date with url. It returns at once when the local file
        /// already has the remote length; otherwise it resumes from the file's end or restarts.
        /// Each attempt rereads the file's length, so a retry continues from what a failed attempt
        /// wrote. A canceled download leaves its bytes on disk for a later call.
        /// </summary>
        public async Task DownloadFileByHttpWebRequest(
            CancellationToken cancellationToken,
            string downloadFilePath,
            string url,
            bool isSendProgress = true)
        {
            // Declared outside the retry loop so the final exception can carry the last status,
            // the connected endpoint and every attempt's message.
            long localFileSize = 0;
            var statusCode = -1;
            var endPointIp = string.Empty;
            var exceptionHistory = string.Empty;
            try
            {
                var triedCount = 0;
                // triedCount goes 1, 2, 3; the third failure rethrows from the inner catch, so the
                // loop ends only by returning or throwing.
                while (++triedCount <= _downloadFileTryLimit)
                {
                    try
                    {
                        var fileInfo = new FileInfo(downloadFilePath);

                        var folderName = Path.GetDirectoryName(fileInfo.FullName);

                        // A folder that did not exist cannot hold a partial file, so the size
                        // comparison is skipped and the range starts at 0.
                        if (!Directory.Exists(folderName))
                        {
                            Directory.CreateDirectory(folderName);
                            localFileSize = 0;
                        }
                        else if (fileInfo.Exists)
                        {
                            localFileSize = fileInfo.Length;

                            if (isSendProgress && triedCount == 1)
                            {
                                // Reports the bytes already on disk first, so the chunk deltas
                                // that follow add up to the file's full size. A retry's bytes
                                // were already reported as chunks.
                                DownloadProgressChanged?.Invoke(localFileSize);
                            }

                            // A failed size lookup throws here and uses up an attempt like any
                            // other error. Example: 500 bytes on disk and 500 remote returns at
                            // once; 300 on disk and 1000 remote asks for bytes from 300.
                            var remoteFileSize = await GetContentLengthFromUrlAsync(url);
                            if (remoteFileSize == localFileSize)
                            {
                                return;
                            }

                            // A local file longer than the remote one, or a remote size not
                            // given (-1), cannot be resumed: the whole file is asked for.
                            if (remoteFileSize < localFileSize)
                            {
                                localFileSize = 0;
                            }
                        }

                        // Checked before the request is sent, because GetResponse below does not
                        // take the token.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                        }

                        var httpWebRequest = CreateHttpWebRequest(url);
                        // Asks for bytes from localFileSize to the end; with 0 the whole file is
                        // asked for as a range, and a 206 answer then still writes from position
                        // 0.
                        httpWebRequest.AddRange(localFileSize);

                        // Declared before it is assigned so the lambda can remove itself from the
                        // ServicePoint, which can be shared with other requests to the same host.
                        // It only records the remote address for error reports, and it runs when a
                        // connection is made.
                        BindIPEndPoint endPointdelegate = null;
                        endPointdelegate = (servicePoint, remoteEndPoint, retryCount) =>
                        {
                            servicePoint.BindIPEndPointDelegate = (BindIPEndPoint)
                                    Delegate.Remove(servicePoint.BindIPEndPointDelegate, endPointdelegate);
                            endPointIp = remoteEndPoint.ToString();
                            return null;
                        };

                        var servicePoint = httpWebRequest.ServicePoint;
                        servicePoint.BindIPEndPointDelegate = (BindIPEndPoint)
                            Delegate.Combine(servicePoint.BindIPEndPointDelegate, endPointdelegate);

                        // The earlier bytes are kept until the response shows where its body
                        // starts.
                        using (var saveFileStream = new FileStream(
                            downloadFilePath,
                            FileMode.OpenOrCreate,
                            FileAccess.Write,
                            FileShare.ReadWrite))
                        {
                            // GetResponse blocks without the token, and an error status surfaces
                            // here as a WebException that counts as a failed attempt.
                            using (var webResponse = httpWebRequest.GetResponse())
                            {
                                using (var respStream = webResponse.GetResponseStream())
                                {
                                    var buffer = new byte[4096];

                                    if (webResponse is HttpWebResponse httpRes)
                                    {
                                        statusCode = (int)httpRes.StatusCode;
                                    }

                                    // A ranged answer (206) continues the file; any other is the
                                    // whole file (a server may ignore the range), which is
                                    // written from the start, taking back what was reported past it.
                                    var writePosition = statusCode == 206 ? localFileSize : 0;
                                    // Example: 1200 bytes on disk with a remote size of 1000 sets
                                    // localFileSize to 0, so writePosition is 0 and -1200 is
                                    // reported; a 206 resume from 800 with 800 bytes on disk takes
                                    // nothing back.
                                    if (isSendProgress && saveFileStream.Length > writePosition)
                                    {
                                        DownloadProgressChanged?.Invoke(writePosition - saveFileStream.Length);
                                    }

                                    // Truncating first drops stale bytes past writePosition, so a
                                    // shorter new body cannot leave old data at the file's end.
                                    saveFileStream.SetLength(writePosition);
                                    saveFileStream.Seek(writePosition, SeekOrigin.Begin);

                                    var bytesRead = await respStream.ReadAsync(
                                        buffer,
                                        0,
                                        buffer.Length,
                                        cancellationToken);

                                    // Each chunk is written before it is reported, and the token
                                    // goes to every read and write.
                                    while (bytesRead > 0)
                                    {
                                        await saveFileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);

                                        if (isSendProgress)
                                        {
                                            DownloadProgressChanged?.Invoke(bytesRead);
                                        }

                                        bytesRead = await respStream.ReadAsync(
                                            buffer,
                                            0,
                                            buffer.Length,
                                            cancellationToken);
                                    }
                                }
                            }
                        }

                        return;
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Each failure adds a tagged entry such as "[1]: msg " to the history, and
                        // every failure before the last is swallowed so the loop can retry.
                        Logger.Instance.Error(ex);

                        exceptionHistory += $"[{triedCount}]: {ex.Message} ";
                        if (triedCount >= _downloadFileTryLimit)
                        {
                            throw;
                        }
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                Logger.Instance.Error(ex);
                throw;
            }
            catch (WebException ex)
            {
                // The status comes from the exception's own response here, -1 when it has none,
                // and DetailMsg names the WebExceptionStatus, such as Timeout.
                var sc = -1;
                if (ex.Response is HttpWebResponse httpResponse)
                {
                    sc = (int)httpResponse.StatusCode;
                }

                var realEx = new FileDownloadWriteException("DownloadFileByHttpWebRequest", ex)
                {
                    EndPointIp = endPointIp,
                    StatusCode = sc,
                    Uri = url,
                    FilePath = downloadFilePath,
                    DetailMsg = ex.Status.ToString(),
                    ExceptionHistory = exceptionHistory
                };

                Logger.Instance.Error(realEx);
                throw realEx;
            }
            catch (Exception ex)
            {
                var realEx = new FileDownloadWriteException("DownloadFileByHttpWebRequest", ex)
                {
                    EndPointIp = endPointIp,
                    StatusCode = statusCode,
                    Uri = url,
                    FilePath = downloadFilePath,
                    ExceptionHistory = exceptionHistory,
                };

                Logger.Instance.Error(realEx);
                throw realEx;
            }
        }

        /// <summary>
        /// Downloads url to "tempPath.zip", unpacks it if the URL contains ".zip", hashes tempPath
        /// (or the download itself otherwise), and deletes both files. Any failure or cancellation
        /// gives null. A leftover archive from an earlier run is overwritten.
        /// </summary>
        public async Task<string> GetHashValueFileByHttpWebRequest(
            CancellationToken cancellationToken,
            string url,
            string tempPath)
        {
            try
            {
                var httpWebRequest = CreateHttpWebRequest(url);
                string hashValue = null;

                // Cancellation aborts the request, which makes pending reads fail and end up in
                // the catch blocks; the registration is released once the download ends.
                using (cancellationToken
                    .Register(httpWebRequest.Abort))
                using (var saveFileStream = new FileStream($@"{tempPath }.zip", FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                {
                    // GetResponse blocks, and until it returns only the Abort registration above
                    // can stop it.
                    using (var httpWebResponse = httpWebRequest.GetResponse())
                    {
                        using (var respStream = httpWebResponse.GetResponseStream())
                        {
                            var buffer = new byte[4096];
                            var bytesRead = await respStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                            while (bytesRead > 0)
                            {
                                await saveFileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);
                                bytesRead = await respStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                            }
                        }
                    }
                }

                // A substring test over the whole URL, query string included, decides whether the
                // download is unpacked.
                if (url.Contains(".zip"))
                {
                    FilePatchHelper.DeCompressFiles($@"{tempPath }.zip", tempPath);
                    hashValue = FilePatchHelper.MakeFileHash(tempPath);
                }
                else
                {
                    // Without ".zip" in the URL the download itself is hashed.
                    hashValue = FilePatchHelper.MakeFileHash($@"{tempPath }.zip");
                }

                // File.Delete does not throw for a missing file, so the non-zip branch, which
                // writes nothing to tempPath here, does not fail on the second delete.
                File.Delete($@"{tempPath }.zip");
                File.Delete(tempPath);

                return hashValue;
            }
            catch (OperationCanceledException ocEx)
            {
                Logger.Instance.Error(ocEx);
                return null;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return null;
            }
        }
    }
}

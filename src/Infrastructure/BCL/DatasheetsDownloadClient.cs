/*
 * Downloads bytes from a URL with token-based cancellation, and records the URI of the latest
 * response that WebClient obtains.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace SingleComponentEditor.Infrastructure.BCL
{
    // A WebClient that remembers the address the data came from at last (after redirects); http(s) and file URLs.
    internal class DatasheetsDownloadClient : WebClient
    {
        public Uri ResponseUri { get; private set; }

        /// <summary>
        /// A token that is already cancelled throws before any request. During the download the
        /// registration calls WebClient.CancelAsync, and the WebException this raises becomes an
        /// OperationCanceledException carrying the token. A WebException without a cancel request
        /// passes through unchanged. A relative or malformed url makes the Uri constructor throw.
        /// </summary>
        public async Task<byte[]> DownloadDataTaskAsync(string url, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            using (token.Register(CancelAsync))
            {
                try
                {
                    return await DownloadDataTaskAsync(new Uri(url)).ConfigureAwait(false);
                }
                catch (WebException) when (token.IsCancellationRequested)
                {
                    throw new OperationCanceledException(token);
                }
            }
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            return Remember(base.GetWebResponse(request));
        }

        protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
        {
            return Remember(base.GetWebResponse(request, result));
        }

        /// <summary>
        /// Both GetWebResponse overloads, sync and async, pass through here, so ResponseUri follows
        /// the most recent response; a null response sets it to null.
        /// </summary>
        private WebResponse Remember(WebResponse response)
        {
            ResponseUri = response?.ResponseUri;
            return response;
        }
    }
}

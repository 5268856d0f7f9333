// Stand-in for the audit site that LormeMex.Auditor sends its audit GETs to (Audit.AuditWebSite).
// It listens on the loopback address and port it is given, answers 200 to GET /Audit/... (404 to
// anything else) and records each audit path as it was sent, so a caller can read what reached it.
namespace LormeMex.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.Net;

    /// <summary>
    /// A small HTTP listener recording the paths of the audit requests it receives.
    /// </summary>
    public sealed class AuditSite
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<string> _paths = new List<string>();

        /// <summary>
        /// Starts listening at the given root, e.g. "http://127.0.0.1:5006/".
        /// </summary>
        public AuditSite(string prefix)
        {
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        /// <summary>
        /// The paths (with any query, undecoded) of the audit requests received so far, oldest first.
        /// </summary>
        public string[] Paths
        {
            get { lock (_paths) { return _paths.ToArray(); } }
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context = _listener.EndGetContext(result);
            _listener.BeginGetContext(OnRequest, null);
            string path = context.Request.RawUrl;
            bool audit = context.Request.HttpMethod == "GET" && path.StartsWith("/Audit/", StringComparison.Ordinal);
            if (audit)
            {
                lock (_paths) { _paths.Add(path); }
            }
            context.Response.StatusCode = audit ? 200 : 404;
            context.Response.Close();
        }
    }
}

// Stand-in for the Pelrivex update portal: a small HTTP server that answers the portal's plain GET requests
// (versions, versions/{productId}, download/{productId}/{version}) from a folder laid out {productId}\{version}.zip.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace PelrivexPortal
{
    public class PortalServer : IDisposable
    {
        private readonly string _folder;
        private readonly HttpListener _listener = new HttpListener();

        public PortalServer(string folder, int port)
        {
            _folder = folder;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        /// <summary>
        /// Starts listening and answers the requests in the background until Dispose
        /// </summary>
        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return; // the listener was stopped
                    }
                    answer(context);
                }
            });
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void answer(HttpListenerContext context)
        {
            string[] parts = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            byte[] body = null;

            if (parts.Length == 1 && parts[0] == "versions")
            {
                body = text(Directory.GetDirectories(_folder)
                    .Select(dir => new { Id = Path.GetFileName(dir), Versions = versionsOf(Path.GetFileName(dir)) })
                    .Where(product => product.Versions.Any())
                    .Select(product => product.Id + "=" + product.Versions.OrderBy(toVersion).Last()));
            }
            else if (parts.Length == 2 && parts[0] == "versions")
            {
                body = text(versionsOf(parts[1]).OrderBy(toVersion));
            }
            else if (parts.Length == 3 && parts[0] == "download")
            {
                string file = Path.Combine(_folder, parts[1], parts[2] + ".zip");
                if (File.Exists(file))
                {
                    body = File.ReadAllBytes(file);
                    context.Response.ContentType = "application/zip";
                }
            }

            try
            {
                if (body == null)
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        /// <summary>
        /// The versions of a product: the names of the zip files in its folder
        /// </summary>
        private IEnumerable<string> versionsOf(string productId)
        {
            string dir = Path.Combine(_folder, productId);
            return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.zip").Select(Path.GetFileNameWithoutExtension) : Enumerable.Empty<string>();
        }

        private static Version toVersion(string version)
        {
            Version parsed;
            return Version.TryParse(version, out parsed) ? parsed : new Version(0, 0, 0, 0);
        }

        private static byte[] text(IEnumerable<string> lines)
        {
            return Encoding.UTF8.GetBytes(string.Concat(lines.Select(line => line + "\r\n")));
        }
    }
}

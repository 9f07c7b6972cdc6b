/*
 * Wraps HTTP GET calls to an update portal whose base URI comes from the PortalUrl app setting.
 * Every request address is resolved relative to that base. If the base's last path segment has no
 * trailing slash, that segment is replaced rather than extended. GetAllVersions fills the shared
 * Versions dictionary from the plain-text "versions" resource, GetVersions returns the lines of
 * "versions/{id}", and Download saves a package file. IsAlive probes the same "versions" resource
 * with a short timeout, so callers can test reachability before the slower calls.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace X3000_ControlCenterFunction
{
    /// <summary>
    /// Zugriff auf das Pelrivex Update-Portal (HTTP GET unterhalb der Einstellung PortalUrl)
    /// </summary>
    public class PelrivexPortalIF
    {
        #region Private Fields
        /// <summary>
        /// Applies only to the IsAlive probe; the other requests use the WebClient defaults.
        /// </summary>
        private const int ALIVE_TIMEOUT_MS = 3000;
        private readonly Uri _baseAddress;
        #endregion

        #region Public Fields
        /// <summary>
        /// Neueste Version je Produkt (Produkt-Id, Version), gefüllt von GetAllVersions
        /// </summary>
        public Dictionary<int, string> Versions { get; } = new Dictionary<int, string>();

        /// <summary>
        /// Das Portal antwortet auf "versions"
        /// </summary>
        public bool IsAlive
        {
            get
            {
                try
                {
                    // Uses the same resource as GetAllVersions, so a live portal is one that can
                    // serve the version list.
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(_baseAddress, "versions"));
                    request.Timeout = ALIVE_TIMEOUT_MS;
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        // GetResponse throws WebException for error status codes, which ends in
                        // the catch. Only exactly 200 counts as alive, so another success code
                        // such as 204 gives false. Only WebException is caught; other exceptions
                        // reach the caller.
                        return response.StatusCode == HttpStatusCode.OK;
                    }
                }
                catch (WebException)
                {
                    return false;
                }
            }
        }
        #endregion

        public PelrivexPortalIF()
        {
            // The setting must hold an absolute URI, since the Uri constructor throws otherwise;
            // creating this class then fails before any request is made.
            _baseAddress = new Uri(ConfigurationManager.AppSettings["PortalUrl"]);
        }

        #region Public Methods
        /// <summary>
        /// Liest die neueste Version jedes Produkts (Zeilen "Produkt-Id=Version") nach Versions
        /// </summary>
        public async Task GetAllVersions()
        {
            string text = await getString("versions");

            // Cleared only after the download has succeeded, so a request that throws leaves the
            // previous entries in place.
            Versions.Clear();
            foreach (string line in splitLines(text))
            {
                string[] parts = line.Split(new[] { '=' }, 2);
                int productId;
                if (parts.Length == 2 && int.TryParse(parts[0].Trim(), out productId))
                {
                    Versions[productId] = parts[1].Trim();
                }
            }
        }

        /// <summary>
        /// Liefert alle Versionen eines Produkts, die das Portal anbietet
        /// </summary>
        public async Task<List<string>> GetVersions(int productId)
        {
            // Yields an empty list when the response has no non-blank lines.
            return splitLines(await getString($"versions/{productId}")).ToList();
        }

        /// <summary>
        /// Lädt das Paket einer Version eines Produkts nach targetFile
        /// </summary>
        public async Task Download(int productId, string version, string targetFile)
        {
            using (WebClient client = new WebClient())
            {
                // EscapeDataString keeps the version a single path segment, turning a space into
                // %20 and a '/' into %2F. An existing targetFile is overwritten.
                await client.DownloadFileTaskAsync(new Uri(_baseAddress, $"download/{productId}/{Uri.EscapeDataString(version)}"), targetFile);
            }
        }
        #endregion

        #region Private
        private async Task<string> getString(string relativeAddress)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return await client.DownloadStringTaskAsync(new Uri(_baseAddress, relativeAddress));
            }
        }

        private static IEnumerable<string> splitLines(string text)
        {
            // Splitting on both '\r' and '\n' handles CRLF and LF text alike. Blank and
            // whitespace-only lines are dropped after trimming.
            return text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Trim()).Where(line => line.Length > 0);
        }
        #endregion
    }
}

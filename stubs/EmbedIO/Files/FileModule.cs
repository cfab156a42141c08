// Stand-in for EmbedIO.Files.FileModule (static folder and embedded resources): GET/HEAD of files with a content type by extension, index.html and byte ranges.
using System.Net;
using System.Reflection;

namespace EmbedIO.Files
{
    public class FileModule : WebModuleBase
    {
        const string DefaultDocument = "index.html";

        static readonly Dictionary<string, string> s_contentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".html"] = "text/html", [".htm"] = "text/html", [".css"] = "text/css", [".js"] = "application/javascript",
            [".mjs"] = "application/javascript", [".json"] = "application/json", [".map"] = "application/json",
            [".txt"] = "text/plain", [".xml"] = "application/xml", [".svg"] = "image/svg+xml", [".png"] = "image/png",
            [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".gif"] = "image/gif", [".webp"] = "image/webp",
            [".ico"] = "image/x-icon", [".mp4"] = "video/mp4", [".webm"] = "video/webm", [".mp3"] = "audio/mpeg",
            [".wav"] = "audio/wav", [".ogg"] = "audio/ogg", [".woff"] = "font/woff", [".woff2"] = "font/woff2",
            [".ttf"] = "font/ttf", [".otf"] = "font/otf", [".pdf"] = "application/pdf", [".wasm"] = "application/wasm",
        };

        // Maps a path below the base route to an open stream, or null when there is none; throws UnauthorizedAccessException for a folder.
        readonly Func<string, Stream> _open;

        FileModule(string baseRoute, Func<string, Stream> open) : base(baseRoute)
        {
            _open = open;
        }

        internal static FileModule ForFolder(string baseRoute, string fileSystemPath) =>
            new FileModule(baseRoute, relativePath =>
            {
                var root = Path.GetFullPath(fileSystemPath);
                var fullPath = Path.GetFullPath(Path.Combine(root, relativePath.TrimStart('/')));
                if (fullPath != root && !fullPath.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                    return null;
                if (Directory.Exists(fullPath))
                {
                    fullPath = Path.Combine(fullPath, DefaultDocument);
                    if (!File.Exists(fullPath))
                        throw new UnauthorizedAccessException();
                }
                return File.Exists(fullPath) ? File.OpenRead(fullPath) : null;
            });

        // "/reactjs/index.html" is the resource "<pathPrefix>.reactjs.index.html".
        internal static FileModule ForResources(string baseRoute, Assembly assembly, string pathPrefix) =>
            new FileModule(baseRoute, relativePath =>
                relativePath == "/" ? null : assembly.GetManifestResourceStream(pathPrefix + relativePath.Replace('/', '.')));

        internal override async Task<bool> HandleAsync(HttpContextImpl context, string relativePath)
        {
            var method = context.Request.HttpMethod;
            if (method != "GET" && method != "HEAD")
            {
                context.SendStatus(405);
                return true;
            }

            relativePath = Uri.UnescapeDataString(relativePath);
            Stream stream;
            try
            {
                stream = _open(relativePath);
            }
            catch (UnauthorizedAccessException)
            {
                context.SendStatus(403);
                return true;
            }
            if (stream == null)
            {
                context.SendStatus(404);
                return true;
            }

            using (stream)
            {
                var response = context.RawResponse;
                var name = relativePath.EndsWith("/") ? DefaultDocument : relativePath;
                response.ContentType = s_contentTypes.TryGetValue(Path.GetExtension(name), out var type) ? type : "application/octet-stream";
                response.Headers["Accept-Ranges"] = "bytes";

                long length = stream.Length, start = 0, end = length - 1;
                var range = context.Request.Headers["Range"];
                if (range != null)
                {
                    if (!TryParseRange(range, length, out start, out end))
                    {
                        response.Headers["Content-Range"] = $"bytes */{length}";
                        context.SendStatus(416);
                        return true;
                    }
                    response.StatusCode = (int)HttpStatusCode.PartialContent;
                    response.Headers["Content-Range"] = $"bytes {start}-{end}/{length}";
                }

                var count = end - start + 1;
                response.ContentLength64 = count;
                context.HeadersSent = true;
                if (method == "HEAD" || count <= 0)
                    return true;

                stream.Seek(start, SeekOrigin.Begin);
                var buffer = new byte[81920];
                while (count > 0)
                {
                    var read = await stream.ReadAsync(buffer, 0, (int)Math.Min(buffer.Length, count)).ConfigureAwait(false);
                    if (read <= 0)
                        break;
                    await response.OutputStream.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                    count -= read;
                }
            }
            return true;
        }

        // One range only: "bytes=a-b", "bytes=a-" or "bytes=-n".
        static bool TryParseRange(string header, long length, out long start, out long end)
        {
            start = 0;
            end = length - 1;
            if (!header.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase) || header.Contains(','))
                return false;
            var parts = header.Substring(6).Split('-');
            if (parts.Length != 2)
                return false;
            if (parts[0].Trim() == "")
            {
                if (!long.TryParse(parts[1], out var suffix) || suffix <= 0)
                    return false;
                start = Math.Max(0, length - suffix);
                return length > 0;
            }
            if (!long.TryParse(parts[0], out start) || start >= length)
                return false;
            if (parts[1].Trim() != "")
            {
                if (!long.TryParse(parts[1], out end) || end < start)
                    return false;
                end = Math.Min(end, length - 1);
            }
            return true;
        }
    }
}

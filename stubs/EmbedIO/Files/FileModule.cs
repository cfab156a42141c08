// Stand-in for EmbedIO.Files.FileModule (static folder and embedded resources): whole files with a content type by extension, and index.html.
using System.Reflection;

namespace EmbedIO.Files
{
    /// <summary>
    /// Range headers are ignored and each file is sent whole with status 200, whereas EmbedIO's
    /// FileModule can answer partial content.
    /// </summary>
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

        // Maps a path below the base route to an open stream, or null when there is none.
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
                    fullPath = Path.Combine(fullPath, DefaultDocument);
                return File.Exists(fullPath) ? File.OpenRead(fullPath) : null;
            });

        // "/reactjs/index.html" is the resource "<pathPrefix>.reactjs.index.html".
        internal static FileModule ForResources(string baseRoute, Assembly assembly, string pathPrefix) =>
            new FileModule(baseRoute, relativePath =>
                relativePath == "/" ? null : assembly.GetManifestResourceStream(pathPrefix + relativePath.Replace('/', '.')));

        internal override async Task<bool> HandleAsync(HttpContextImpl context, string relativePath)
        {
            relativePath = Uri.UnescapeDataString(relativePath);
            var stream = _open(relativePath);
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
                response.ContentLength64 = stream.Length;
                context.HeadersSent = true;
                await stream.CopyToAsync(response.OutputStream).ConfigureAwait(false);
            }
            return true;
        }
    }
}

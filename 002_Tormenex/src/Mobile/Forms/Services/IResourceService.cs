using System.IO;

namespace Tormenex.Mobile.Forms.Services
{
    /// <summary>
    /// Reads contents of the specified resource file.
    /// </summary>
    public interface IResourceService
    {
        /// <summary>
        /// Gets stream over file with the specified path.
        /// </summary>
        /// <param name="path">Path to the file, uses '/' as delimiter (platform independent format).</param>
        /// <returns><see cref="Stream"/>, which can be used to read the file.</returns>
        Stream GetStream(string path);

        /// <summary>
        /// Gets a full path to the specified resource.
        /// </summary>
        /// <param name="path">Path to the file, uses '/' as delimiter (platform independent format).</param>
        /// <returns>Platform dependent path to the file.</returns>
        string GetFullPath(string path);
    }
}

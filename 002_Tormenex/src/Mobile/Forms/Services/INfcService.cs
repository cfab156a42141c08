using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Tormenex.Mobile.Forms.Services
{
    /// <summary>
    /// Provides NFC functionality.
    /// </summary>
    public interface INfcService
    {
        /// <summary>
        /// Listens for NFC scans. This method blocks until scanning is stopped or the error is occured.
        /// </summary>
        /// <returns>
        /// Scan results, message data.
        /// </returns>
        Task<List<string>> Listen(CancellationToken ct);

        /// <summary>
        /// Listens for NFC scans. This method blocks until the scanning is stopped or an error occurs. 
        /// To be able interrupt the scanning, use the <see cref="Listen(CancellationToken)"/> method.
        /// </summary>
        /// <returns>
        /// Scan results, message data.
        /// </returns>
        Task<List<string>> Listen();

        /// <summary>
        /// Aborts NFC scanning. This method won't throw an exception, when scanning is not running.
        /// </summary>
        Task Abort();
    }
}

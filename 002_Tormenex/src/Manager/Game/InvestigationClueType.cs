/*
 * Closed set of clue kinds, each a shared instance with a string id, and a lookup from that string
 * back to the instance.
 */
using System.Linq;

namespace Tormenex.Manager.Game
{
    public class InvestigationClueType
    {
        public static readonly InvestigationClueType ScannableCode
            = new InvestigationClueType { Id = "scannableCode" };

        public static readonly InvestigationClueType Automatic
            = new InvestigationClueType { Id = "automatic" };

        public static readonly InvestigationClueType BodyPartAnalyzable
            = new InvestigationClueType { Id = "bodyPartAnalyzable" };

        public static readonly InvestigationClueType Geolocalized
            = new InvestigationClueType { Id = "geolocalized" };

        /// <summary>
        /// Must stay after the four fields. Static initializers run in textual order, so placed
        /// earlier this array would capture nulls.
        /// </summary>
        private static readonly InvestigationClueType[] All = new[] {
            ScannableCode, Automatic, BodyPartAnalyzable, Geolocalized
        };

        public static InvestigationClueType GetById(string id)
        {
            // Exact, case-sensitive match: GetById("automatic") returns Automatic, while
            // "Automatic", an unknown id or null makes First throw InvalidOperationException.
            return All.First(o => o.Id == id);
        }

        public string Id { get; set; }

        private InvestigationClueType()
        {            
        }
    }
}

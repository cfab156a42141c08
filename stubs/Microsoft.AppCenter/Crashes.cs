// Stand-in for Microsoft.AppCenter.Crashes: TrackError writes the error and its properties to standard error.
using System.Text;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            try
            {
                var text = new StringBuilder();
                text.Append("[Crashes] ").AppendLine(exception?.ToString() ?? "(null)");
                if (properties != null)
                {
                    foreach (var property in properties)
                    {
                        text.Append("[Crashes]   ").Append(property.Key).Append(" = ").AppendLine(property.Value);
                    }
                }

                // One write, so lines from several threads don't interleave.
                Console.Error.Write(text.ToString());
            }
            catch
            {
                // Fire-and-forget: tracking never throws.
            }
        }
    }
}

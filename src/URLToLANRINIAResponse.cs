/*
 * Carries a single string payload named data.
 */
namespace MelleNix
{
    public class URLToLANRINIAResponse
    {
        public string data { get; set; }

        /// <summary>
        /// Starts data as an empty string instead of null.
        /// </summary>
        public URLToLANRINIAResponse()
        {
            data = "";

        }
    }

}

// Stand-in for the EvdaRen ElsaRenSDK's JSON settings (not in the tree, not served).
using Newtonsoft.Json;

namespace EvdaRen.ElsaRenSDK.Util
{
    public static class ConverterJSON
    {
        /// <summary>
        /// Replies may carry fields this side does not know; they are skipped.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Ignore
        };
    }
}

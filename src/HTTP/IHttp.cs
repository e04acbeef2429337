using System;

namespace HTTP
{
    /// <summary>
    /// Interface for download web services
    /// </summary>
    public interface IHTTP
    {
        /// <summary>
        /// Download a web targeted date
        /// </summary>
        /// <param name="url">Target url</param>
        /// <param name="callback">Called with the requested data, if success is true</param>
        void Get(string url, Action<string, bool> callback);
    }
}

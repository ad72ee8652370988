using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;

namespace MediaPortal.Plugins.Trailers.Providers
{
    /// <summary>
    /// A source of trailers: its root index, the index of a key and the details of a title.
    /// </summary>
    public abstract class TrailerProviderBase
    {
        public readonly TrailerCollection Trailers = new TrailerCollection();

        public abstract string ProviderId();
        public abstract string ProviderName();
        public abstract string ProviderImage();
        public abstract Index GetIndex();
        public abstract Index GetIndex(string key);
        public abstract Trailer GetDetails(string key);

        /// <summary>
        /// The page's text, through the system's default proxy.
        /// </summary>
        protected string GetString(string url)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                return client.DownloadString(url);
            }
        }

        /// <summary>
        /// The feed's document element, or null when it can't be fetched or read.
        /// </summary>
        protected XmlNode GetXml(string url)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(GetString(url));
                return doc.DocumentElement;
            }
            catch (Exception e)
            {
                MediaPortal.GUI.Library.Log.Error("[MyTrailers] Unable to read {0}: {1}", url, e.Message);
                return null;
            }
        }
    }

    /// <summary>
    /// The titles a provider knows, by key.
    /// </summary>
    public class TrailerCollection : Dictionary<string, Trailer>
    {
        /// <summary>
        /// Returns the title with this key, adding it first when missing.
        /// </summary>
        public Trailer Set(string key)
        {
            if (!ContainsKey(key))
                this[key] = new Trailer();
            return this[key];
        }
    }
}

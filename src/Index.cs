using System.Collections.Generic;

namespace MediaPortal.Plugins.Trailers
{
    /// <summary>
    /// One page of a provider: its folders and titles.
    /// </summary>
    public class Index : List<IndexItem>
    {
    }

    public class IndexItem
    {
        public string Label;
        public string Key;
        public string Image;
        public bool Folder;

        public IndexItem()
        {
        }

        public IndexItem(string label, string key, bool folder)
        {
            this.Label = label;
            this.Key = key;
            this.Folder = folder;
        }
    }
}

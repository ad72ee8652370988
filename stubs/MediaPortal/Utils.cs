// Stand-in for MediaPortal's utility library: the helpers the plugin calls.
using MediaPortal.GUI.Library;

namespace MediaPortal.Util
{
    public static class Utils
    {
        public static void SetDefaultIcons(GUIListItem item)
        {
            if (string.IsNullOrEmpty(item.IconImage))
                item.IconImage = item.IsFolder ? "defaultFolder.png" : "defaultVideo.png";
        }

        public static string GetObjectCountLabel(int iTotalItems)
        {
            return iTotalItems + " Objects";
        }
    }
}

// These namespaces only need to exist for the plugin's usings.
namespace MediaPortal.Configuration
{
    public static class Config
    {
    }
}

namespace MediaPortal.Profile
{
    public static class Settings
    {
    }
}

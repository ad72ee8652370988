// Stand-in for MediaPortal's properties, strings, skin context and log: what the plugin calls.
using System;
using System.Collections.Generic;

namespace MediaPortal.GUI.Library
{
    public static class GUIPropertyManager
    {
        private static readonly SortedDictionary<string, string> _properties = new SortedDictionary<string, string>();

        public static void SetProperty(string tag, string value)
        {
            lock (_properties)
                _properties[tag] = value;
        }

        public static string GetProperty(string tag)
        {
            string value;
            lock (_properties)
                return _properties.TryGetValue(tag, out value) ? value : string.Empty;
        }

        /// <summary>
        /// A copy of every property that is set, for the host to show.
        /// </summary>
        public static SortedDictionary<string, string> Properties
        {
            get
            {
                lock (_properties)
                    return new SortedDictionary<string, string>(_properties);
            }
        }
    }

    public static class GUILocalizeStrings
    {
        public static string Get(int dwCode)
        {
            // A few codes map to fixed English texts, and any other code comes back as its digits;
            // MediaPortal reads these texts from its language files.
            switch (dwCode)
            {
                case 100: return "View: Icons";
                case 101: return "View: List";
                case 417: return "View: Large Icons";
                case 733: return "View: Filmstrip";
                case 268: return "Sort by: Name";
                case 366: return "Sort by: Year";
                case 495: return "Options";
                default: return dwCode.ToString();
            }
        }
    }

    public static class GUIGraphicsContext
    {
        public static string Skin { get; set; }
    }

    public static class Log
    {
        public static void Debug(string format, params object[] arg)
        {
            write("Debug", format, arg);
        }

        public static void Info(string format, params object[] arg)
        {
            write("Info", format, arg);
        }

        public static void Error(string format, params object[] arg)
        {
            write("Error", format, arg);
        }

        private static void write(string level, string format, object[] arg)
        {
            // Lines go to the console's error stream instead of MediaPortal's log file.
            Console.Error.WriteLine(level + ": " + string.Format(format, arg));
        }
    }
}

// Stand-in for MediaPortal's player: nothing is rendered; a played http(s) URL is printed.
using System;
using MediaPortal.GUI.Library;

namespace MediaPortal.Player
{
    public static class g_Player
    {
        public enum MediaType
        {
            Video,
            Music,
            Unknown
        }

        public delegate void StartedHandler(MediaType type, string filename);
        public delegate void ChangedHandler(MediaType type, int stoptime, string filename);
        public delegate void StoppedHandler(MediaType type, int stoptime, string filename);
        public delegate void EndedHandler(MediaType type, string filename);

        public static event StartedHandler PlayBackStarted;
        public static event ChangedHandler PlayBackChanged;
        public static event StoppedHandler PlayBackStopped;
        public static event EndedHandler PlayBackEnded;

        /// <summary>
        /// The URL that plays, or null.
        /// </summary>
        public static string CurrentFile { get; private set; }

        public static bool FullScreen { get; set; }

        public static bool PlayVideoStream(string url, string title)
        {
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return false;

            CurrentFile = url;
            Console.WriteLine("Playing \"{0}\": {1}", title, url);
            if (PlayBackStarted != null)
                PlayBackStarted(MediaType.Video, url);
            return true;
        }

        public static bool Play(string url)
        {
            // Play goes through the same http(s) check, so a local file path gives false here,
            // whereas MediaPortal's g_Player.Play also opens files.
            return PlayVideoStream(url, url);
        }

        public static void ShowFullScreenWindow()
        {
            GUIWindowManager.ActivateWindow((int)GUIWindow.Window.WINDOW_FULLSCREEN_VIDEO);
        }

        /// <summary>
        /// Stops playback and returns to the window before the fullscreen video.
        /// </summary>
        public static void Stop()
        {
            if (CurrentFile == null)
                return;

            string file = CurrentFile;
            CurrentFile = null;
            FullScreen = false;
            if (PlayBackStopped != null)
                PlayBackStopped(MediaType.Video, 0, file);
            GUIWindowManager.ShowPreviousWindow();
        }
    }
}

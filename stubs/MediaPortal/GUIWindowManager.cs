// Stand-in for MediaPortal's window manager: keeps the windows and hands the host's input on.
using System.Collections.Concurrent;
using System.Collections.Generic;
using MediaPortal.Dialogs;

namespace MediaPortal.GUI.Library
{
    public static class GUIWindowManager
    {
        private static readonly Dictionary<int, GUIWindow> _windows = new Dictionary<int, GUIWindow>();
        private static readonly Stack<int> _previousWindows = new Stack<int>();
        private static readonly BlockingCollection<System.Action> _input = new BlockingCollection<System.Action>();
        private static GUIWindow _routedWindow = null;

        static GUIWindowManager()
        {
            Add(new GUIDialogMenu());
            Add(new GUIDialogNotify());
        }

        public static int ActiveWindow { get; private set; }

        /// <summary>
        /// The modal dialog that takes the input, or -1.
        /// </summary>
        public static int RoutedWindow
        {
            get { return _routedWindow == null ? -1 : _routedWindow.GetID; }
        }

        public static void Add(GUIWindow window)
        {
            _windows[window.GetID] = window;
        }

        public static GUIWindow GetWindow(int windowId)
        {
            GUIWindow window;
            _windows.TryGetValue(windowId, out window);
            return window;
        }

        public static void ActivateWindow(int windowId)
        {
            if (windowId != ActiveWindow)
                _previousWindows.Push(ActiveWindow);
            showWindow(windowId);
        }

        public static void ShowPreviousWindow()
        {
            showWindow(_previousWindows.Count > 0 ? _previousWindows.Pop() : (int)GUIWindow.Window.WINDOW_HOME);
        }

        private static void showWindow(int windowId)
        {
            ActiveWindow = windowId;
            GUIWindow window = GetWindow(windowId);
            if (window != null)
                window.PageLoad();
        }

        /// <summary>
        /// Queues the user's action for the modal dialog, or else the active window.
        /// </summary>
        public static void OnNewAction(Action action)
        {
            SendThreadCallback(() =>
            {
                GUIWindow window = _routedWindow ?? GetWindow(ActiveWindow);
                if (window != null)
                    window.OnAction(action);
            });
        }

        /// <summary>
        /// Queues host work that must run on the GUI thread, in turn with the user's actions.
        /// </summary>
        public static void SendThreadCallback(System.Action callback)
        {
            _input.Add(callback);
        }

        /// <summary>
        /// One step of the host's loop: runs the next queued input, waiting briefly for one.
        /// </summary>
        public static bool Process()
        {
            System.Action input;
            if (!_input.TryTake(out input, 10))
                return false;
            input();
            return true;
        }

        internal static GUIWindow RouteToWindow(GUIWindow window)
        {
            GUIWindow previous = _routedWindow;
            _routedWindow = window;
            return previous;
        }
    }
}

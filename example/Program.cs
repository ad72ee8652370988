// An example host: does MediaPortal's part for the plugin on the console. It loads the plugin's
// window, hands it the typed commands as the user's actions, and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MediaPortal.GUI.Library;
using MediaPortal.Player;
using MediaPortal.Plugins.Trailers;
using Action = MediaPortal.GUI.Library.Action;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Maps each command word to a control ID on the window. printScreen reads the same IDs
        /// back to draw the button row, and ID 3 is also cast to GUISortButtonControl for the
        /// "order" command.
        /// </summary>
        private static readonly Dictionary<string, int> _buttons = new Dictionary<string, int>()
        {
            { "view", 2 }, { "sort", 3 }, { "refresh", 5 }, { "provider", 6 }
        };

        private static GUITrailers _window;
        /// <summary>
        /// Only the callback queued at the end of readCommands sets this. SendThreadCallback runs
        /// that callback on the main thread, so the loop below reads the flag on the same thread
        /// that writes it.
        /// </summary>
        private static bool _quit = false;

        public static void Main(string[] args)
        {
            GUIGraphicsContext.Skin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "skin");
            _window = new GUITrailers();
            // When Init fails, the host exits before registering or activating anything.
            if (!_window.Init())
                return;

            GUIWindowManager.Add(_window);
            GUIWindowManager.ActivateWindow(_window.GetID);
            printScreen();
            new Thread(readCommands) { IsBackground = true }.Start();

            // Runs until "quit" or the end of input sets _quit, or until the home window becomes
            // the active one.
            while (!_quit && GUIWindowManager.ActiveWindow != (int)GUIWindow.Window.WINDOW_HOME)
            {
                // The screen is printed again only when Process returns true. Nothing is printed
                // after the last callback has set _quit.
                if (GUIWindowManager.Process() && !_quit)
                    printScreen();
            }
            // This message appears only when the loop ended because the home window became active.
            if (!_quit)
                Console.WriteLine("The window was left.");
            _window.DeInit();
        }

        /// <summary>
        /// Reads the typed commands on their own thread, so that they reach the window while it
        /// waits for a load or a dialog.
        /// </summary>
        private static void readCommands()
        {
            string line;
            // The end of input (null) ends the loop just as "quit" does, so both paths reach the
            // final callback below.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string command = line.Trim();
                switch (command)
                {
                    case "up": send(Action.ActionType.ACTION_MOVE_UP); break;
                    case "down": send(Action.ActionType.ACTION_MOVE_DOWN); break;
                    case "enter": send(Action.ActionType.ACTION_SELECT_ITEM); break;
                    case "back": send(Action.ActionType.ACTION_PREVIOUS_MENU); break;
                    case "order":
                        // The order is toggled through SendThreadCallback, so the change happens
                        // on the main thread rather than on this reader thread.
                        GUIWindowManager.SendThreadCallback(((GUISortButtonControl)_window.GetControl(3)).ToggleOrder);
                        break;
                    case "stop": GUIWindowManager.SendThreadCallback(g_Player.Stop); break;
                    // An empty line queues a callback that does nothing, so the GUI thread gets a
                    // pass with nothing changed.
                    case "": GUIWindowManager.SendThreadCallback(delegate { }); break;
                    default:
                        if (_buttons.ContainsKey(command))
                        {
                            // Focusing the button and selecting it happen in one callback, so no
                            // other action can come between them. command is declared inside the
                            // while loop, so each callback captures its own line even though it
                            // runs later.
                            GUIWindowManager.SendThreadCallback(delegate
                            {
                                GUIControl.FocusControl(_window.GetID, _buttons[command]);
                                _window.OnAction(new Action(Action.ActionType.ACTION_SELECT_ITEM));
                            });
                        }
                        else
                        {
                            // Any other text is sent one character at a time as key presses. For
                            // example, typing "2" while a GUIDialogMenu is open picks its second
                            // row ('2' - '0' = 2).
                            foreach (char c in command)
                                GUIWindowManager.OnNewAction(new Action(new Key(c), Action.ActionType.ACTION_KEY_PRESSED));
                        }
                        break;
                }
            }
            // Setting _quit through a callback lets the main loop see it after a Process call on
            // its own thread. The loop then ends without printing again.
            GUIWindowManager.SendThreadCallback(delegate { _quit = true; });
        }

        /// <summary>
        /// The action goes through the window manager rather than straight to _window, so an open
        /// dialog that DoModal routed to receives it.
        /// </summary>
        private static void send(Action.ActionType type)
        {
            GUIWindowManager.OnNewAction(new Action(type));
        }

        private static void printScreen()
        {
            Console.WriteLine();
            if (GUIWindowManager.ActiveWindow == (int)GUIWindow.Window.WINDOW_FULLSCREEN_VIDEO)
                Console.WriteLine("[Fullscreen video] " + g_Player.CurrentFile);

            // Only non-blank properties named #view or #itemcount, or starting with #MyTrailers.
            // or #Play.Current., are printed.
            foreach (KeyValuePair<string, string> property in GUIPropertyManager.Properties)
            {
                if (!string.IsNullOrWhiteSpace(property.Value) && (property.Key == "#view" || property.Key == "#itemcount" ||
                    property.Key.StartsWith("#MyTrailers.") || property.Key.StartsWith("#Play.Current.")))
                    Console.WriteLine(property.Key + " = " + property.Value);
            }

            GUIFacadeControl facade = (GUIFacadeControl)_window.GetControl(50);
            // The facade (50) holds the trailers. When it is hidden, the list with ID 4 holds the
            // clips and is printed instead.
            GUIListControl list = facade.Visible ? facade : (GUIListControl)_window.GetControl(4);
            Console.WriteLine((facade.Visible ? "Trailers (" + facade.CurrentLayout + ")" : "Clips") + (list.Focus ? " *" : "") + ":");
            for (int i = 0; i < list.Count; i++)
            {
                // The selected row is marked with ">", and Label2 is shown in parentheses only
                // when it is not empty.
                Console.WriteLine((i == list.SelectedListItemIndex ? "  > " : "    ") + list[i].Label +
                    (string.IsNullOrEmpty(list[i].Label2) ? "" : "  (" + list[i].Label2 + ")"));
            }

            foreach (int id in _buttons.Values)
            {
                GUIButtonControl button = (GUIButtonControl)_window.GetControl(id);
                GUISortButtonControl sort = button as GUISortButtonControl;
                // "^" or "v" shows the direction only on the sort button, and "*" marks whichever
                // button has focus.
                Console.Write("[" + button.Label + (sort == null ? "" : sort.IsAscending ? " ^" : " v") + (button.Focus ? " *" : "") + "] ");
            }
            Console.WriteLine();
        }
    }
}

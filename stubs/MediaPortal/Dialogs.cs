// Stand-in for MediaPortal's dialogs: DoModal prints the dialog and takes the answer from the
// host's input (a row number or Back).
using System;
using System.Collections.Generic;
using MediaPortal.GUI.Library;
using Action = MediaPortal.GUI.Library.Action;

namespace MediaPortal.Dialogs
{
    public abstract class GUIDialogWindow : GUIWindow
    {
        private string _heading = string.Empty;
        private bool _closed;

        public void SetHeading(string heading)
        {
            _heading = heading;
        }

        public void SetHeading(int iString)
        {
            SetHeading(GUILocalizeStrings.Get(iString));
        }

        public void DoModal(int parentId)
        {
            Console.WriteLine("== " + _heading + " ==");
            foreach (string line in Lines())
                Console.WriteLine(line);

            _closed = false;
            GUIWindow previous = GUIWindowManager.RouteToWindow(this);
            while (!_closed)
                GUIWindowManager.Process();
            GUIWindowManager.RouteToWindow(previous);
        }

        protected void Close()
        {
            _closed = true;
        }

        protected abstract IEnumerable<string> Lines();
    }

    public class GUIDialogMenu : GUIDialogWindow
    {
        private readonly List<string> _rows = new List<string>();

        public GUIDialogMenu()
        {
            GetID = (int)Window.WINDOW_DIALOG_MENU;
        }

        /// <summary>
        /// 1-based; -1 when the dialog was cancelled.
        /// </summary>
        public int SelectedId { get; private set; }

        /// <summary>
        /// The 0-based row; set before DoModal to preselect one.
        /// </summary>
        public int SelectedLabel { get; set; }

        public string SelectedLabelText
        {
            get { return SelectedLabel >= 0 && SelectedLabel < _rows.Count ? _rows[SelectedLabel] : string.Empty; }
        }

        public void Reset()
        {
            SetHeading(string.Empty);
            _rows.Clear();
            SelectedId = -1;
            SelectedLabel = 0;
        }

        public void Add(string strLabel)
        {
            _rows.Add(strLabel);
        }

        public void AddLocalizedString(int iLocalizedString)
        {
            Add(GUILocalizeStrings.Get(iLocalizedString));
        }

        /// <summary>
        /// Only Back and digit keys are handled here, and moves and Select are ignored.
        /// MediaPortal's menu, by contrast, picks the focused row on Select. Because one key gives
        /// one digit, only rows 1 to 9 can be chosen.
        /// </summary>
        public override void OnAction(Action action)
        {
            if (action.wID == Action.ActionType.ACTION_PREVIOUS_MENU)
            {
                SelectedId = -1;
                Close();
            }
            else if (action.wID == Action.ActionType.ACTION_KEY_PRESSED && action.m_key != null)
            {
                int row = action.m_key.KeyChar - '0';
                if (row >= 1 && row <= _rows.Count)
                {
                    SelectedLabel = row - 1;
                    SelectedId = row;
                    Close();
                }
            }
        }

        protected override IEnumerable<string> Lines()
        {
            for (int i = 0; i < _rows.Count; i++)
                yield return (i == SelectedLabel ? "> " : "  ") + (i + 1) + ". " + _rows[i];
        }
    }

    public class GUIDialogNotify : GUIDialogWindow
    {
        private string _text = string.Empty;

        public GUIDialogNotify()
        {
            GetID = (int)Window.WINDOW_DIALOG_NOTIFY;
        }

        public void SetText(string text)
        {
            _text = text;
        }

        public override void OnAction(Action action)
        {
            if (action.wID == Action.ActionType.ACTION_PREVIOUS_MENU || action.wID == Action.ActionType.ACTION_SELECT_ITEM)
                Close();
        }

        protected override IEnumerable<string> Lines()
        {
            yield return _text;
        }
    }

    /// <summary>
    /// This host has no on-screen keyboard: it is not registered, and never confirms.
    /// </summary>
    public class VirtualKeyboard : GUIWindow
    {
        public string Text { get; set; }

        public bool IsConfirmed { get; private set; }

        public void Reset()
        {
            Text = string.Empty;
        }

        public void DoModal(int parentId)
        {
            IsConfirmed = false;
        }
    }
}

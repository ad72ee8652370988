// Stand-in for MediaPortal's skin controls: the members the plugin calls, written from those calls.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MediaPortal.GUI.Library
{
    public class GUIControl
    {
        public GUIControl()
        {
            Visible = true;
        }

        public int GetID { get; set; }

        public bool Focus { get; set; }

        public bool Visible { get; set; }

        public virtual void AllocResources()
        {
        }

        public virtual void FreeResources()
        {
        }

        private static GUIControl find(int windowId, int controlId)
        {
            GUIWindow window = GUIWindowManager.GetWindow(windowId);
            return window == null ? null : window.GetControl(controlId);
        }

        public static void ClearControl(int windowId, int controlId)
        {
            GUIListControl list = find(windowId, controlId) as GUIListControl;
            if (list != null)
                list.Clear();
        }

        public static void SetControlLabel(int windowId, int controlId, string label)
        {
            GUIButtonControl button = find(windowId, controlId) as GUIButtonControl;
            if (button != null)
                button.Label = label;
        }

        public static void FocusControl(int windowId, int controlId)
        {
            GUIWindow window = GUIWindowManager.GetWindow(windowId);
            if (window != null)
                window.Controls.ForEach(c => c.Focus = c.GetID == controlId);
        }
    }

    public class GUIButtonControl : GUIControl
    {
        private string _label = string.Empty;

        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }
    }

    public delegate void SortEventHandler(object sender, SortEventArgs e);

    public class SortEventArgs : EventArgs
    {
        public SortEventArgs(SortOrder order)
        {
            Order = order;
        }

        public SortOrder Order { get; private set; }
    }

    public class GUISortButtonControl : GUIButtonControl
    {
        private bool _isAscending = true;

        public event SortEventHandler SortChanged;

        public bool IsAscending
        {
            get { return _isAscending; }
            set { _isAscending = value; }
        }

        /// <summary>
        /// The user clicked the order arrow: the order turns and SortChanged is raised.
        /// </summary>
        public void ToggleOrder()
        {
            _isAscending = !_isAscending;
            if (SortChanged != null)
                SortChanged(this, new SortEventArgs(_isAscending ? SortOrder.Ascending : SortOrder.Descending));
        }
    }

    public class GUIListControl : GUIControl
    {
        private readonly List<GUIListItem> _items = new List<GUIListItem>();
        private int _selected = -1;

        public int Count
        {
            get { return _items.Count; }
        }

        public GUIListItem this[int index]
        {
            get { return _items[index]; }
        }

        public void Add(GUIListItem item)
        {
            _items.Add(item);
            if (_selected < 0)
                _selected = 0;
        }

        public void Clear()
        {
            _items.Clear();
            _selected = -1;
        }

        public GUIListItem SelectedListItem
        {
            get { return _selected >= 0 && _selected < _items.Count ? _items[_selected] : null; }
        }

        /// <summary>
        /// The item that becomes selected raises its OnItemSelected.
        /// </summary>
        public int SelectedListItemIndex
        {
            get { return _selected; }
            set
            {
                _selected = value;
                if (SelectedListItem != null)
                    SelectedListItem.ItemSelected(this);
            }
        }

        public void Sort(IComparer<GUIListItem> comparer)
        {
            _items.Sort(comparer);
        }

        internal void MoveSelection(int step)
        {
            if (_items.Count > 0)
                SelectedListItemIndex = Math.Max(0, Math.Min(_items.Count - 1, _selected + step));
        }
    }

    public class GUIFacadeControl : GUIListControl
    {
        /// <summary>
        /// Only four layouts exist here; MediaPortal's facade also has others, such as AlbumView
        /// and Playlist.
        /// </summary>
        public enum Layout
        {
            List,
            SmallIcons,
            LargeIcons,
            Filmstrip
        }

        private readonly GUIControl _listLayout = new GUIControl();
        private readonly GUIControl _thumbnailLayout = new GUIControl();
        private readonly GUIFilmstripControl _filmstripLayout = new GUIFilmstripControl();

        public Layout CurrentLayout { get; set; }

        public GUIControl ListLayout
        {
            get { return _listLayout; }
        }

        public GUIControl ThumbnailLayout
        {
            get { return _thumbnailLayout; }
        }

        public GUIFilmstripControl FilmstripLayout
        {
            get { return _filmstripLayout; }
        }
    }

    public class GUIFilmstripControl : GUIControl
    {
        public string InfoImageFileName { get; set; }
    }

    public class GUIListItem
    {
        public delegate void ItemSelectedHandler(GUIListItem item, GUIControl parent);

        public event ItemSelectedHandler OnItemSelected;

        public GUIListItem()
            : this(string.Empty)
        {
        }

        public GUIListItem(string label)
        {
            Label = label;
        }

        public string Label { get; set; }
        public string Label2 { get; set; }
        public string Path { get; set; }
        public bool IsFolder { get; set; }
        public string IconImage { get; set; }
        public string IconImageBig { get; set; }
        public string ThumbnailImage { get; set; }
        public object AlbumInfoTag { get; set; }

        internal void ItemSelected(GUIControl parent)
        {
            if (OnItemSelected != null)
                OnItemSelected(this, parent);
        }
    }
}

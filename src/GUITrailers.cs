/*
 * A MediaPortal window that browses trailer indexes from a selectable provider, shows one
 * trailer's details with its list of videos, and plays a chosen video. Navigation is a stack of
 * breadcrumbs: showProvider clears it and pushes the provider root, showIndex and showDetails push
 * their page, showPrevious pops two entries and reloads the earlier one, and OnPageLoad pops and
 * rebuilds the current page when the window is shown again. Each list page is kept whole in
 * _listItems and copied into the facade by updateTrailerBrowser, so the number-key filter and
 * sorting can rebuild the visible list from it. Playback can route the URL through a VideoProxy
 * when the provider implements IProxyHandler, and _playingTrailer limits the player event handlers
 * to playback this window started.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Web;
using MediaPortal.GUI.Library;
using MediaPortal.Player;
using MediaPortal.Dialogs;
using MediaPortal.Util;
using MediaPortal.Configuration;
using MediaPortal.Plugins;
using MediaPortal.Profile;
using MediaPortal.Plugins.Trailers.Common;
using Action = MediaPortal.GUI.Library.Action;
using Utils = MediaPortal.Util.Utils;

namespace MediaPortal.Plugins.Trailers
{
    public class GUITrailers : GUIWindow
    {
        #region Constants

        /// <summary>
        /// Returned by GetID as this window's identifier.
        /// </summary>
        private const int windowId = 5900;
        /// <summary>
        /// Prefix of every skin property this window sets, e.g. "#MyTrailers.Details.Title".
        /// </summary>
        private const string _labelPrefix = "#MyTrailers.";

        /// <summary>
        /// Breadcrumb key that marks the provider's root index rather than a sub-index key;
        /// OnPageLoad, showPrevious and the refresh button compare against it to choose
        /// showProvider over showIndex.
        /// </summary>
        private const string pathProvider = "//PROVIDER";

        #endregion

        #region Skin Controls

        /// <summary>
        /// Facade for provider and index lists in list, icon or filmstrip layout; updateGuiState
        /// hides it while a trailer's details are shown.
        /// </summary>
        [SkinControlAttribute(50)]
        protected GUIFacadeControl trailerBrowser = null;

        [SkinControlAttribute(2)]
        protected GUIButtonControl btnViewAs = null;
        [SkinControlAttribute(3)]
        protected GUISortButtonControl btnSortBy = null;

        /// <summary>
        /// List of the selected trailer's videos on the details page; each item's Path is the video
        /// label and its AlbumInfoTag the Video.
        /// </summary>
        [SkinControlAttribute(4)]
        protected GUIListControl videoBrowser = null;

        [SkinControlAttribute(5)]
        protected GUIButtonControl btnRefresh = null;

        [SkinControlAttribute(6)]
        protected GUIButtonControl btnProvider = null;

        #endregion

        #region State Enum
        /// <summary>
        /// Page the window is on. showProvider and showIndex set List, showDetails sets Details,
        /// and each breadcrumb stores the state of its page.
        /// </summary>
        public enum State
        {
            Home,
            List,
            Details,
            Video
        }
        #endregion

        #region View Enum
        /// <summary>
        /// Facade views, cycled in this order by onChangeFacadeView and mapped to facade layouts by
        /// SwitchView.
        /// </summary>
        public enum View
        {
            List,
            Icons,
            LargeIcons,
            FilmStrip
        }
        #endregion

        #region Breadcrumb Data Structure
        /// <summary>
        /// One visited page: the label restored as #view, the key passed back to GetIndex or
        /// GetDetails (or pathProvider for the root), and the page state.
        /// </summary>
        private struct Breadcrumb
        {
            public string Label;
            public string Key;
            public State State;

            public Breadcrumb(string label, string key, State state)
            {
                this.Label = label;
                this.Key = key;
                this.State = state;
            }
        }
        #endregion

        #region Variables

        private State _guiState = State.Home;
        private View _guiView = View.List;
        /// <summary>
        /// Top entry is the current page; a count of 1 means the provider root is showing, which
        /// the Back key and OnClickPrevious use to decide between leaving the window and stepping
        /// back.
        /// </summary>
        private Stack<Breadcrumb> _guiHistory = new Stack<Breadcrumb>();
        /// <summary>
        /// Sort method and direction that OnSort applies to both _listItems and the facade.
        /// </summary>
        private GUIListItemTrailerComparer.SortMethod _guiSortMethod = GUIListItemTrailerComparer.SortMethod.Title;
        private bool _guiSortAsc = true;

        /// <summary>
        /// Created in Init; supplies the provider, indexes, trailer details, and the Cancelled flag
        /// checked after each fetch.
        /// </summary>
        private TrailerData _data = null;

        private Trailer _selectedTrailer = null;
        private Video _selectedVideo = null;
        /// <summary>
        /// Key into _selectedVideo.Size picked in OnShowDialogSelectVideo and read by PlayTrailer
        /// and UpdatePlaybackInfo.
        /// </summary>
        private VideoQuality _selectedVideoSize;
        /// <summary>
        /// Created on the first play through a provider that implements IProxyHandler, reused after
        /// that, and stopped in DeInit.
        /// </summary>
        private VideoProxy _videoProxy = null;
        /// <summary>
        /// Set just before playback starts and cleared on stop, change, end or failure; the
        /// g_Player handlers check it so other playback in the application is ignored.
        /// </summary>
        private bool _playingTrailer = false;

        private string _guiLabelView = string.Empty;
        private string _guiLabelHeader = string.Empty;
        /// <summary>
        /// Item count shown as #itemcount; updateTrailerBrowser excludes the ".." entry from it.
        /// </summary>
        private int _guiLabelItemcount = 0;

        /// <summary>
        /// Full, unfiltered items of the current list page, including ".." on sub-indexes; the
        /// facade may show only a filtered subset of them.
        /// </summary>
        private List<GUIListItem> _listItems = new List<GUIListItem>();
        /// <summary>
        /// Encoded number keys typed on a list page; filterListItems keeps items whose encoded
        /// label contains it.
        /// </summary>
        private string _listFilter = string.Empty;
        #endregion

        #region Constructor

        /// <summary>
        /// The handlers are attached to static g_Player events, which also fire for playback
        /// started elsewhere; _playingTrailer filters those out.
        /// </summary>
        public GUITrailers()
        {
            // Event handlers
            g_Player.PlayBackStarted += new g_Player.StartedHandler(OnPlayBackStarted);
            // A change of media ends the trailer state just as a stop does, so it reuses
            // OnPlayBackStopped.
            g_Player.PlayBackChanged += new g_Player.ChangedHandler(OnPlayBackStopped);
            g_Player.PlayBackStopped += new g_Player.StoppedHandler(OnPlayBackStopped);
            g_Player.PlayBackEnded += new g_Player.EndedHandler(OnPlayBackEnded);
        }
        #endregion

        #region Public Methods

        #region GUI Window Overrides
        public override int GetID
        {
            get { return windowId; }
            set { base.GetID = value; }
        }

        /// <summary>
        /// Seeds the provider and every index, details and video property before loading the skin,
        /// so the skin has values before any data arrives. The provider must be selected before
        /// _data.Provider is read for the labels.
        /// </summary>
        public override bool Init()
        {
            TrailersPlugin.Initialize();

            _data = new TrailerData();
            // Selects the provider whose key is "1"; OnShowProviders changes it later.
            _data.SelectProvider = "1";
            _guiLabelView = _data.Provider.ProviderName();

            // Set initial properties
            SetProperty(_labelPrefix + "Provider", "Source: " + _data.Provider.ProviderName());
            
            // Index properties
            SetProperty(_labelPrefix + "Index.Title", " ");
            SetProperty(_labelPrefix + "Index.Director", " ");
            SetProperty(_labelPrefix + "Index.Genre", " ");
            SetProperty(_labelPrefix + "Index.Cast", " ");
            SetProperty(_labelPrefix + "Index.Studio", " ");
            SetProperty(_labelPrefix + "Index.ReleaseDate", " ");
            SetProperty(_labelPrefix + "Index.Year", " ");
            SetProperty(_labelPrefix + "Index.Rating", " ");
            SetProperty(_labelPrefix + "Index.Description", " ");
            SetProperty(_labelPrefix + "Index.Poster", "");

            // Details properties
            SetProperty(_labelPrefix + "Details.Title", " ");
            SetProperty(_labelPrefix + "Details.Director", " ");
            SetProperty(_labelPrefix + "Details.Genre", " ");
            SetProperty(_labelPrefix + "Details.Cast", " ");
            SetProperty(_labelPrefix + "Details.Studio", " ");
            SetProperty(_labelPrefix + "Details.ReleaseDate", " ");
            SetProperty(_labelPrefix + "Details.Year", " ");
            SetProperty(_labelPrefix + "Details.Rating", " ");
            SetProperty(_labelPrefix + "Details.Description", " ");
            SetProperty(_labelPrefix + "Details.Poster", "");

            // Video properties
            SetProperty(_labelPrefix + "Video.Title", " ");
            SetProperty(_labelPrefix + "Video.Image", "");
            SetProperty(_labelPrefix + "Video.Description", " ");
            SetProperty(_labelPrefix + "Video.Quality", " ");
            SetProperty(_labelPrefix + "Video.Published", " ");

            // The window loads only if the skin file in the current skin folder loads; its result
            // is Init's result.
            return Load(GUIGraphicsContext.Skin + @"\mytrailers.xml");
        }

        /// <summary>
        /// Stops the proxy only if PlayTrailer created one.
        /// </summary>
        public override void DeInit()
        {
            base.DeInit();

            // Shutdown the proxy server if running
            if (_videoProxy != null)
                _videoProxy.Stop();
        }

        /// <summary>
        /// Runs on each visit. With history, it pops the current page's breadcrumb and calls the
        /// show method that pushes it again, so the page is rebuilt without the stack growing; with
        /// no history it loads the provider root.
        /// </summary>
        protected override void OnPageLoad()
        {
            // Back to breadcrumb
            if (_guiHistory.Count != 0)
            {
                Breadcrumb bc;
                switch (_guiState)
                {
                    case State.List:
                        // Popped first because showIndex pushes its own entry; without the pop
                        // each return to the window would add one more breadcrumb. showProvider
                        // clears the stack anyway.
                        bc = _guiHistory.Pop();
                        switch (bc.Key)
                        {
                            case pathProvider:
                                showProvider();
                                break;
                            default:
                                showIndex(bc.Key);
                                break;
                        }
                        break;
                    // Details are rebuilt from the stored key; _guiLabelView keeps whatever value
                    // it had.
                    case State.Details:
                        bc = _guiHistory.Pop();
                        showDetails(bc.Key);
                        break;
                }
            }
            else
            {
                showProvider();
            }

            // Add Control Event Handlers, once: the controls outlive the page, so the handler of
            // an earlier visit is taken off first.
            if (btnSortBy != null)
            {
                btnSortBy.SortChanged -= new SortEventHandler(OnSortChanged);
                btnSortBy.SortChanged += new SortEventHandler(OnSortChanged);
            }

            // Applies the remembered layout before updateGuiState shows or hides the facade.
            SwitchView();
            updateGuiState();

            base.OnPageLoad();
        }

        //when we are overiding the onaction procedure, we can still receive the actions easily.
        public override void OnAction(Action action)
        {
            switch (action.wID)
            {
                // On a list page with an active filter, Back only clears the filter. Otherwise,
                // with 0 or 1 breadcrumbs (the root), it leaves the window, and deeper it steps
                // back one page.
                case Action.ActionType.ACTION_PREVIOUS_MENU:
                    if (!String.IsNullOrEmpty(_listFilter) && _guiState != State.Details)
                    {
                        _listFilter = string.Empty;
                        filterListItems();
                    }
                    else
                    {
                        switch (_guiHistory.Count)
                        {
                            case 0:
                            case 1:
                                GUIWindowManager.ShowPreviousWindow();
                                break;
                            default: 
                                // When CancelData returns true, the press is spent on the
                                // cancellation and no page change follows.
                                if (!cancelDownloadWorker())
                                    showPrevious();
                                updateGuiState();
                                updateGuiButtons();
                                break;
                        }                        
                    }
                    break;

                // Number-key filter for list pages: '*' clears it, and digits, '(', '#' and '§'
                // are run through NumPadEncode, the same encoding filterListItems applies to
                // labels, so both sides of the comparison use one form.
                case Action.ActionType.ACTION_KEY_PRESSED:
                    if (action.m_key != null && _guiState != State.Details)
                    {
                        if ((action.m_key.KeyChar >= 48 && action.m_key.KeyChar <= 57) || // Numeric
                            action.m_key.KeyChar == 42 || // Asterisk *
                            action.m_key.KeyChar == 40 || // Paren (
                            action.m_key.KeyChar == 35 || // Hash #
                            action.m_key.KeyChar == 167) // Paragraph §
                        {
                            // Erase
                            if (action.m_key.KeyChar == 42)
                            {
                                _listFilter = string.Empty;
                            }
                            else
                            {
                                // Convert and append the character
                                _listFilter += Common.Utils.NumPadEncode(((char)action.m_key.KeyChar).ToString());
                            }

                            filterListItems();
                        }
                        else
                        {
                            // Ignore any unknown key presses.
                            // It'd be nice if we could do jump-to item on letters.
                            // However, virtual keyboard creates the filter text
                            // "abc" from only pressing "2", which is not desired
                        }
                    }
                    break;

                default:
                    base.OnAction(action);
                    break;
            }
        }

        /// <summary>
        /// Facade selection acts only on list pages; video selection opens the quality dialog. The
        /// view, sort, provider and refresh buttons return early and skip the final updateGuiState.
        /// </summary>
        protected override void OnClicked(int controlId, GUIControl control, Action.ActionType actionType)
        {
            if (control == trailerBrowser && actionType == Action.ActionType.ACTION_SELECT_ITEM)
            {
                switch (_guiState)
                {
                    case State.List:
                        // True only for index 0 on a sub-index, where the ".." entry sits, so that
                        // click steps back instead of opening an item.
                        if (OnClickPrevious())
                            break;

                        string key = trailerBrowser.SelectedListItem.Path;
                        if (trailerBrowser.SelectedListItem.IsFolder)
                        {
                            // Set before showIndex so the breadcrumb it pushes carries the
                            // folder's label as #view.
                            _guiLabelView = trailerBrowser.SelectedListItem.Label;
                            showIndex(key);
                        }
                        else
                        {
                            showDetails(key);
                        }
                        break;

                    default:
                        break;
                }                
            }
            else if (control == videoBrowser && actionType == Action.ActionType.ACTION_SELECT_ITEM)
            {
                OnShowDialogSelectVideo();
            }
            else if (control == btnViewAs)
            {
                onChangeFacadeView();
                updateGuiButtons();
                return;
            }
            else if (control == btnSortBy)
            {
                OnShowDialogSortOptions();
                updateGuiButtons();
                return;
            }
            else if (control == btnProvider)
            {
                OnShowProviders();
                updateGuiButtons();
                return;
            }
            else if (control == btnRefresh)
            {
                // Refresh reloads only list pages, passing false as the cache flag.
                switch (_guiState)
                {
                    case State.List:
                        // The current page's breadcrumb is popped because showIndex/showProvider
                        // push it again on reload. If that reload is cancelled or returns no data,
                        // the page stays and its entry is pushed back.
                        int historyCount = _guiHistory.Count;
                        Breadcrumb bc = _guiHistory.Pop();
                        if (bc.Key != pathProvider)
                            showIndex(bc.Key, false);
                        else
                            showProvider(false);
                        // Example: on sub-index A with history [root, A], historyCount is 2 and
                        // the pop leaves 1; a successful showIndex pushes A again (2), but a
                        // cancel or null index leaves 1 < 2, so A is pushed back. On the root,
                        // showProvider clears and pushes one entry (1, not < 1); a cancel leaves
                        // 0, and the root entry is restored.
                        if (_guiHistory.Count < historyCount)
                            _guiHistory.Push(bc);
                        break;
                }
                return;
            }
            else
            {
                base.OnClicked(controlId, control, actionType);
            }

            updateGuiState();

        }

        /// <summary>
        /// Lists the providers in index order; SelectedId -1 means no choice. The code takes
        /// SelectedId as a 1-based position in the order added, hence the -1 when indexing. The new
        /// provider starts a fresh root through showProvider.
        /// </summary>
        private void OnShowProviders()
        {
            GUIDialogMenu dlg = (GUIDialogMenu)GUIWindowManager.GetWindow(((int)GUIWindow.Window.WINDOW_DIALOG_MENU));
            if (dlg == null) return;
            dlg.Reset();
            dlg.SetHeading("Choose Provider");

            Index providers = _data.GetProviders();
            foreach (IndexItem item in providers)
            {
                dlg.Add(item.Label);
            }

            dlg.DoModal(GetID);
            if (dlg.SelectedId == -1)
                return;

            _data.SelectProvider = providers[dlg.SelectedId - 1].Key;
            _guiLabelView = _data.Provider.ProviderName();
            showProvider();
        }
        #endregion

        #region Index methods

        /// <summary>
        /// Loads the root using cached data.
        /// </summary>
        private void showProvider()
        {
            showProvider(true);
        }

        /// <summary>
        /// A cancelled fetch returns before any state changes. Otherwise history is reset to one
        /// root breadcrumb carrying the current _guiLabelView, and the list is rebuilt without a
        /// ".." entry because there is nothing to go back to.
        /// </summary>
        private void showProvider(bool cache)
        {
            Index idx = _data.GetIndex(cache);
            if (_data.Cancelled)
                return;

            // Update GUI State
            _guiState = State.List;
            _guiHistory.Clear();
            _guiHistory.Push(new Breadcrumb(_guiLabelView, pathProvider, _guiState));

            // Update List
            _listItems.Clear();

            foreach (IndexItem item in idx)
            {
                addGUIListItem(item);
            }

            updateTrailerBrowser();
        }

        private void showIndex(string key)
        {
            showIndex(key, true);
        }

        /// <summary>
        /// A cancelled fetch changes nothing. A null index shows the no-data dialog and pushes no
        /// breadcrumb, which the refresh button detects by the history count. The ".." item is
        /// added first so it lands at index 0, where OnClickPrevious and updateTrailerBrowser
        /// expect it.
        /// </summary>
        private void showIndex(string key, bool cache)
        {
            Index idx = _data.GetIndex(key, cache);
            if (_data.Cancelled)
                return;

            if (idx == null)
            {
                onShowDialogNoData();
            }
            else
            {
                // Update GUI State
                _guiState = State.List;
                _guiHistory.Push(new Breadcrumb(_guiLabelView, key, _guiState));

                // Update Listview
                _listItems.Clear();
                addGUIListItemBack();

                foreach (IndexItem item in idx)
                {
                    addGUIListItem(item);
                }

                updateTrailerBrowser();
            }
        }

        /// <summary>
        /// Fetches one trailer and on success pushes a Details breadcrumb, fills the details
        /// properties, and refills videoBrowser from the trailer's media. Game trailers relabel the
        /// Cast, Director and Studio captions. A ReleaseDate of DateTime.MinValue means no date,
        /// shown as "Coming Soon".
        /// </summary>
        private void showDetails(string key)
        {
            _selectedTrailer = _data.GetDetails(key);

            if (_data.Cancelled)
                return;

            if (_selectedTrailer == null)
            {
                onShowDialogNoData();
            }
            else
            {
                // Update GUI State
                _guiState = State.Details;
                _guiHistory.Push(new Breadcrumb(_guiLabelView, key, _guiState));

                GUIControl.ClearControl(GetID, videoBrowser.GetID);

                // Update GUI Properties
                _guiLabelHeader = _selectedTrailer.Title;

                if (_selectedTrailer.Type == Trailer.TrailerType.Game)
                {
                    SetProperty(_labelPrefix + "Details.Label.Cast", "Platform");
                    SetProperty(_labelPrefix + "Details.Label.Director", "Developer");
                    SetProperty(_labelPrefix + "Details.Label.Studio", "Publisher");
                }
                else
                {
                    SetProperty(_labelPrefix + "Details.Label.Cast", "Cast");
                    SetProperty(_labelPrefix + "Details.Label.Director", "Director");
                    SetProperty(_labelPrefix + "Details.Label.Studio", "Studio");
                }

                SetProperty(_labelPrefix + "Details.Title", _selectedTrailer.Title);
                SetProperty(_labelPrefix + "Details.Director", _selectedTrailer.Director);                
                SetProperty(_labelPrefix + "Details.Genre", _selectedTrailer.Genres.ToString());
                SetProperty(_labelPrefix + "Details.Cast", _selectedTrailer.Cast.ToString());
                SetProperty(_labelPrefix + "Details.Studio", _selectedTrailer.Studio);
                if (_selectedTrailer.ReleaseDate != DateTime.MinValue)
                    SetProperty(_labelPrefix + "Details.ReleaseDate", _selectedTrailer.ReleaseDate.ToShortDateString());
                else
                    SetProperty(_labelPrefix + "Details.ReleaseDate", "Coming Soon");

                SetProperty(_labelPrefix + "Details.Year", _selectedTrailer.Year.ToString());
                SetProperty(_labelPrefix + "Details.Rating", _selectedTrailer.Rating);
                SetProperty(_labelPrefix + "Details.Description", _selectedTrailer.Description);
                SetProperty(_labelPrefix + "Details.Poster", _selectedTrailer.Poster);

                // Update Listview
                foreach (Video media in _selectedTrailer.Media)
                {
                    GUIListItem listitem = new GUIListItem();
                    // The label doubles as the key: OnShowDialogSelectVideo looks the video up in
                    // _selectedTrailer.Media by this Path.
                    listitem.Path = media.Label;
                    listitem.Label = media.Label;
                    listitem.IconImage = media.Thumb;
                    listitem.ThumbnailImage = media.Thumb;
                    listitem.AlbumInfoTag = media;
                    Utils.SetDefaultIcons(listitem);
                    listitem.OnItemSelected += new GUIListItem.ItemSelectedHandler(OnVideoSelected);
                    videoBrowser.Add(listitem);
                }

                // Update Video Properties
                if (videoBrowser.Count > 0)
                {
                    // The video properties are filled from the first entry so the panel matches
                    // the first listed video as soon as the page opens.
                    Video v = videoBrowser[0].AlbumInfoTag as Video;
                    SetProperty(_labelPrefix + "Video.Title", v.Label);
                    SetProperty(_labelPrefix + "Video.Image", v.Thumb);
                    SetProperty(_labelPrefix + "Video.Description", v.Description);
                    SetProperty(_labelPrefix + "Video.Published", v.Date.ToShortDateString());
                }

                videoBrowser.Focus = true;
            }
        }
        
        /// <summary>
        /// Pops the current page and the one before it; the show method pushes the earlier page
        /// again, then the item whose Path equals the left page's key is reselected. Example:
        /// [root, A, X] pops X and A, showIndex(A) gives [root, A] and selects X's item. Callers
        /// reach it only with two or more entries, since a second Pop on a one-entry stack throws.
        /// </summary>
        private void showPrevious()
        {
            if (_guiHistory.Count == 0) return;

            Breadcrumb thisBc = _guiHistory.Pop();
            Breadcrumb prevBc = _guiHistory.Pop();

            // Restored from the breadcrumb, though showProvider and showIndex set State.List
            // themselves.
            _guiState = prevBc.State;
            switch (prevBc.Key)
            {
                case pathProvider:
                    _guiLabelView = prevBc.Label;
                    showProvider();
                    // Focus on the item we last viewed
                    selectListItemWithKey(thisBc.Key);
                    break;
                default:
                    _guiLabelView = prevBc.Label;
                    showIndex(prevBc.Key);
                    // Focus on the item we last viewed
                    selectListItemWithKey(thisBc.Key);
                    break;
            }
        }

        /// <summary>
        /// Passes on CancelData's result; the Back handler uses it to decide whether the press only
        /// cancelled a fetch.
        /// </summary>
        private bool cancelDownloadWorker()
        {
            return _data.CancelData();
        }
        #endregion

        #region UI Helper Funtions

        /// <summary>
        /// Folders keep the index label. Non-folder items found in _data.Trailers take the
        /// trailer's title, release date as Label2, thumb and poster, and get OnItemSelected; items
        /// missing from the dictionary keep the index label and carry no tag.
        /// </summary>
        private void addGUIListItem(IndexItem idxItem)
        {
            GUIListItem item = new GUIListItem(idxItem.Label);
            item.Path = idxItem.Key;
            item.IsFolder = idxItem.Folder;
            Utils.SetDefaultIcons(item);

            if (!idxItem.Folder)
            {
                if (_data.Trailers.ContainsKey(idxItem.Key))
                {
                    Trailer trailer = _data.Trailers[idxItem.Key];

                    item.AlbumInfoTag = trailer;
                    item.Label = trailer.Title;
                    if (trailer.ReleaseDate != DateTime.MinValue)
                        item.Label2 = trailer.ReleaseDate.ToShortDateString();
                    
                    item.IconImage = trailer.Thumb;
                    item.IconImageBig = trailer.Poster;
                    item.ThumbnailImage = trailer.Poster;

                    item.OnItemSelected += new GUIListItem.ItemSelectedHandler(OnItemSelected);
                }
            }
            
            _listItems.Add(item);
        }

        /// <summary>
        /// The ".." item has no Path and is a folder, so filterListItems always keeps it.
        /// </summary>
        private void addGUIListItemBack()
        {
            GUIListItem item = new GUIListItem("..");
            item.IsFolder = true;
            Utils.SetDefaultIcons(item);

            _listItems.Add(item);

        }

        /// <summary>
        /// Clears focus on every control, then focuses the facade on list pages or the video list
        /// on the details page. With a filter, #itemcount adds the hidden count: 11 stored items
        /// with 4 shown, one of them "..", gives a count of 3 plus " (+7 Filtered)".
        /// </summary>
        private void updateGuiState()
        {
            clearFocus();

            if (_guiState != State.Details)
            {
                SetProperty("#view", _guiLabelView);
                SetProperty("#header.text", _guiLabelHeader);
                SetProperty("#header.label", _guiLabelHeader);

                if (String.IsNullOrEmpty(_listFilter))
                    SetProperty("#itemcount", Utils.GetObjectCountLabel(_guiLabelItemcount));
                else
                    SetProperty("#itemcount", Utils.GetObjectCountLabel(_guiLabelItemcount) + " (+" + (_listItems.Count - trailerBrowser.Count).ToString() + " Filtered)");
                
                SwitchView();

                // Not sure why this is necessary...
                if (!trailerBrowser.Visible)
                {
                    btnSortBy.AllocResources();
                    trailerBrowser.Visible = true;
                }

                trailerBrowser.Focus = true;
            }
            else
            {
                // The details page hides the facade and all three layouts and frees the sort
                // button's resources; the list branch reallocates them when the facade is found
                // hidden.
                btnSortBy.FreeResources();
                trailerBrowser.Visible = false;
                trailerBrowser.ListLayout.Visible = false;
                trailerBrowser.ThumbnailLayout.Visible = false;
                trailerBrowser.FilmstripLayout.Visible = false;
                videoBrowser.Focus = true;
            }
        }

        /// <summary>
        /// Only list pages update the sort button and the source label; on the details page the
        /// buttons are left as they are.
        /// </summary>
        private void updateGuiButtons()
        {
            if (_guiState != State.Details)
            {
                string strLabel = string.Empty;
                switch (_guiSortMethod)
                {
                    case GUIListItemTrailerComparer.SortMethod.Title:
                        strLabel = GUILocalizeStrings.Get(268);
                        break;
                    case GUIListItemTrailerComparer.SortMethod.ReleaseDate:
                        strLabel = "Sort by: Release Date";
                        break;
                    case GUIListItemTrailerComparer.SortMethod.Year:
                        strLabel = GUILocalizeStrings.Get(366);
                        break;
                }

                if (btnSortBy != null)
                {
                    btnSortBy.Label = strLabel;
                    btnSortBy.IsAscending = _guiSortAsc;
                }

                // Rewritten here so the label follows a provider change made in OnShowProviders.
                SetProperty(_labelPrefix + "Provider", "Source: " + _data.Provider.ProviderName());
            }
        }

        /// <summary>
        /// Searches _listItems, not the facade; callers run it right after a reload copied the full
        /// _listItems into the facade, so positions match. A missing key gives -1.
        /// </summary>
        private void selectListItemWithKey(string key)
        {
            trailerBrowser.SelectedListItemIndex = _listItems.FindIndex(item => item.Path == key);
        }

        /// <summary>
        /// An empty filter shows every stored item. Otherwise items stay when their encoded label
        /// contains the filter, or when they are folders, so "..", and a way back, survives any
        /// filter.
        /// </summary>
        private void filterListItems() {
            Predicate<GUIListItem> filter = item =>
                Common.Utils.NumPadEncode(item.Label).Contains(_listFilter) || item.IsFolder;

            List<GUIListItem> items;
            if (String.IsNullOrEmpty(_listFilter)) {
                items = _listItems;
                Log.Debug("Browse Filter OFF", _listFilter);
            } else {
                items = _listItems.FindAll(filter);
                Log.Info("Browse Filter ON: '{0}'", _listFilter);
            }

            updateTrailerBrowser(items);
            updateGuiState();
         }

        private void updateTrailerBrowser()
        {
            updateTrailerBrowser(_listItems);
        }

        /// <summary>
        /// Clears and refills the facade, selects the first item when there is one, and drops ".."
        /// from the count shown. Example: items ["..", A, B] give a count of 2.
        /// </summary>
        private void updateTrailerBrowser(List<GUIListItem> items){
            GUIControl.ClearControl(GetID, trailerBrowser.GetID);


            foreach (GUIListItem item in items)
                trailerBrowser.Add(item);

            _guiLabelItemcount = trailerBrowser.Count;

            if (_guiLabelItemcount > 0)
            {
                trailerBrowser.SelectedListItemIndex = 0;

                // Exclude [..] dir from the list
                if(trailerBrowser[0].Label == "..")
                    _guiLabelItemcount--;
            }

            updateGuiState();  
        }

        /// <summary>
        /// Each control is checked for null before use, including the facade's three layouts.
        /// </summary>
        private void clearFocus()
        {
            if (trailerBrowser != null)
            {
                trailerBrowser.Focus = false;

                if (trailerBrowser.ListLayout != null)
                    trailerBrowser.ListLayout.Focus = false;

                if (trailerBrowser.ThumbnailLayout != null)
                    trailerBrowser.ThumbnailLayout.Focus = false;

                if (trailerBrowser.FilmstripLayout != null)
                    trailerBrowser.FilmstripLayout.Focus = false;
            }

            if (videoBrowser != null)
                videoBrowser.Focus = false;

            if (btnSortBy != null)
                btnSortBy.Focus = false;

            if (btnViewAs != null)
                btnViewAs.Focus = false;

            if (btnRefresh != null)
                btnRefresh.Focus = false;

            if (btnProvider != null)
                btnProvider.Focus = false;
        }

        /// <summary>
        /// Null or empty values are stored as a single space, so the "" passed in Init and
        /// OnVideoSelected ends up as " ".
        /// </summary>
        private void SetProperty(string property, string value)
        {
            if (string.IsNullOrEmpty(value))
                value = " ";

            GUIPropertyManager.SetProperty(property, value);
        }

        /// <summary>
        /// Index 0 with more than one breadcrumb is the ".." entry of a sub-index; anywhere else
        /// the click is left to the normal item handling.
        /// </summary>
        private bool OnClickPrevious()
        {
            if (trailerBrowser.SelectedListItemIndex != 0 || _guiHistory.Count == 1)
                return false;

            showPrevious();
            return true;
        }

        /// <summary>
        /// Advances to the next view in the cycle and applies it at once.
        /// </summary>
        private void onChangeFacadeView()
        {
            switch (_guiView)
            {
                case View.List:
                    _guiView = View.Icons;
                    break;
                case View.Icons:
                    _guiView = View.LargeIcons;
                    break;
                case View.LargeIcons:
                    _guiView = View.FilmStrip;
                    break;
                case View.FilmStrip:
                    _guiView = View.List;
                    break;
            }

            SwitchView();
        }

        /// <summary>
        /// Maps the view to a facade layout and writes the matching localized text onto the view
        /// button; does nothing if the skin has no facade.
        /// </summary>
        private void SwitchView()
        {
            if (trailerBrowser == null)
                return;

            string strLine = string.Empty;
            switch (_guiView)
            {
                case View.List:
                    trailerBrowser.CurrentLayout = GUIFacadeControl.Layout.List;
                    strLine = GUILocalizeStrings.Get(101);
                    break;
                case View.Icons:
                    trailerBrowser.CurrentLayout = GUIFacadeControl.Layout.SmallIcons;
                    strLine = GUILocalizeStrings.Get(100);
                    break;
                case View.LargeIcons:
                    trailerBrowser.CurrentLayout = GUIFacadeControl.Layout.LargeIcons;
                    strLine = GUILocalizeStrings.Get(417);
                    break;
                case View.FilmStrip:
                    trailerBrowser.CurrentLayout = GUIFacadeControl.Layout.Filmstrip;
                    strLine = GUILocalizeStrings.Get(733);
                    break;
            }

            GUIControl.SetControlLabel(GetID, btnViewAs.GetID, strLine);
        }

        /// <summary>
        /// Fires as the video list selection moves; an item without a Video tag blanks the video
        /// properties.
        /// </summary>
        private void OnVideoSelected(GUIListItem item, GUIControl parent)
        {
            Video video = item.AlbumInfoTag as Video;
            if (video != null)
            {
                SetProperty(_labelPrefix + "Video.Title", video.Label);
                SetProperty(_labelPrefix + "Video.Image", video.Thumb);
                SetProperty(_labelPrefix + "Video.Description", video.Description);
                SetProperty(_labelPrefix + "Video.Published", video.Date.ToShortDateString());
            } else {
                SetProperty(_labelPrefix + "Video.Title", "");
                SetProperty(_labelPrefix + "Video.Image", "");
                SetProperty(_labelPrefix + "Video.Description", "");
                SetProperty(_labelPrefix + "Video.Published", "");
            }
        }

        /// <summary>
        /// Attached only to trailer items on list pages. On the details page it just points the
        /// filmstrip info image at the selected trailer's poster; on list pages it fills the Index
        /// properties, and folders or untagged items leave them unchanged.
        /// </summary>
        private void OnItemSelected(GUIListItem item, GUIControl parent)
        {
            if (!item.IsFolder)
            {
                if (_guiState == State.Details)
                {
                    trailerBrowser.FilmstripLayout.InfoImageFileName = _selectedTrailer.Poster;
                }
                else
                {
                    Trailer trailer = item.AlbumInfoTag as Trailer;
                    if (trailer != null)
                    {
                        SetProperty(_labelPrefix + "Index.Title", trailer.Title);
                        SetProperty(_labelPrefix + "Index.Genre", trailer.Genres.ToString());
                        SetProperty(_labelPrefix + "Index.Description", trailer.Description);
                        SetProperty(_labelPrefix + "Index.Thumb", trailer.Poster);
                        if (trailer.ReleaseDate != DateTime.MinValue)
                            SetProperty(_labelPrefix + "Index.ReleaseDate", trailer.ReleaseDate.ToShortDateString());
                        else
                            SetProperty(_labelPrefix + "Index.ReleaseDate", "Coming Soon");

                        SetProperty(_labelPrefix + "Index.Year", trailer.Year.ToString());
                        SetProperty(_labelPrefix + "Index.Director", trailer.Director);
                        SetProperty(_labelPrefix + "Index.Cast", trailer.Cast.ToString());

                        trailerBrowser.FilmstripLayout.InfoImageFileName = trailer.Poster;
                    }
                }
            }
        }

        #endregion

        #region Video Control Functions

        /// <summary>
        /// Looks the video up by the list item's Path. With more than one size, the user picks a
        /// quality label, and a cancel returns without playing; with one size, the loop takes its
        /// only key. Playback follows in both cases.
        /// </summary>
        private void OnShowDialogSelectVideo()
        {
            _selectedVideo = _selectedTrailer.Media[videoBrowser.SelectedListItem.Path];
            if (_selectedVideo.Size.Count > 1)
            {
                GUIDialogMenu dlg = (GUIDialogMenu)GUIWindowManager.GetWindow(((int)GUIWindow.Window.WINDOW_DIALOG_MENU));
                if (dlg == null) return;
                dlg.Reset();
                dlg.SetHeading("Choose your quality");

                foreach (VideoQuality q in _selectedVideo.Size.Keys)
                {
                    dlg.Add(videoQualityToString(q));
                }

                dlg.DoModal(GetID);
                if (dlg.SelectedId == -1)
                    return;

                // The chosen label is mapped back by stringToVideoQuality, so it and
                // videoQualityToString must keep the same text for each quality.
                _selectedVideoSize = stringToVideoQuality(dlg.SelectedLabelText);

            }
            else foreach (VideoQuality q in _selectedVideo.Size.Keys)
                {
                    _selectedVideoSize = q;
                }

            PlayTrailer();
        }

        /// <summary>
        /// Any order but Descending counts as ascending; focus returns to the sort button after the
        /// resort.
        /// </summary>
        private void OnSortChanged(object sender, SortEventArgs e)
        {
            _guiSortAsc = !(e.Order == SortOrder.Descending);
            OnSort();
            GUIControl.FocusControl(GetID, ((GUIControl)sender).GetID);
        }

        /// <summary>
        /// Sorts _listItems too, so a later filter or reload of the facade keeps the chosen order.
        /// </summary>
        private void OnSort()
        {
            // Sort the listview, and the stored items that the number-key filter rebuilds it from
            GUIListItemTrailerComparer comparer = new GUIListItemTrailerComparer(_guiSortMethod, _guiSortAsc);
            _listItems.Sort(comparer);
            trailerBrowser.Sort(comparer);

            updateGuiButtons();
        }

        /// <summary>
        /// Offers title and release date as entries 0 and 1, preselecting the entry whose position
        /// equals the numeric value of _guiSortMethod. Position 1 selects ReleaseDate and anything
        /// else selects Title, so Year is never chosen here.
        /// </summary>
        private void OnShowDialogSortOptions()
        {
            GUIDialogMenu dlg = (GUIDialogMenu)GUIWindowManager.GetWindow(((int)GUIWindow.Window.WINDOW_DIALOG_MENU));
            if (dlg == null) return;
            dlg.Reset();
            dlg.SetHeading(495); //menu

            dlg.AddLocalizedString(268);  // Sort By: Name
            dlg.Add("Sort By: Release Date");  // Sort By: Date

            dlg.SelectedLabel = (int)_guiSortMethod;
            dlg.DoModal(GetID);
            if (dlg.SelectedId == -1)
                return;

            switch (dlg.SelectedLabel)
            {
                case 1: // Release Date
                    _guiSortMethod = GUIListItemTrailerComparer.SortMethod.ReleaseDate;
                    break;
                default: // Name
                    _guiSortMethod = GUIListItemTrailerComparer.SortMethod.Title;
                    break;
            }
            OnSort();
            GUIControl.FocusControl(GetID, btnSortBy.GetID);
        }

        #endregion

        #region Playback Control Functions

        /// <summary>
        /// Takes the URL of the chosen size, routes it through the proxy when the provider supports
        /// one, and tries PlayVideoStream before falling back to Play. Success switches to full
        /// screen; failure shows a notice and clears _playingTrailer.
        /// </summary>
        public void PlayTrailer()
        {
            bool bResult = false;
            // Get the quality selected and use its URL
            string strPlay = _selectedVideo.Size[_selectedVideoSize].OriginalString;

            // Is the IndexItem able to Proxy the video?
            if (_data.Provider is IProxyHandler)
            {
                // Do we already have a proxy?
                if (_videoProxy == null)
                {
                    // Otherwise create a Proxy server to play the video
                    _videoProxy = new VideoProxy((IProxyHandler)_data.Provider);
                    _videoProxy.Start();
                }
                else
                {
                    // The existing proxy is pointed at the current provider, which OnShowProviders
                    // may have changed since it was created.
                    _videoProxy.ProxyHandler = (IProxyHandler)_data.Provider;
                }

                // If our proxy is running, use it
                if (_videoProxy.Started)
                {
                    strPlay = _videoProxy.GetProxyUrl(strPlay);
                }
            }
            
            Log.Info("[MyTrailers] Trying PlayStream()", strPlay);
            // Set before playback begins so the g_Player handlers treat the events that follow as
            // this window's playback.
            _playingTrailer = true;
            
            // We have to use PlayStream, forcing external players
            // exposes references to the proxy server
            bResult = g_Player.PlayVideoStream(strPlay, _selectedTrailer.Title);

            if (!bResult)
            {
                // Finally, try the Play function, which will determine if
                // the URL is streaming and select the correct player
                Log.Info("[MyTrailers] Trying Play()", strPlay);
                bResult = g_Player.Play(strPlay);
            }

            if (bResult)
            {
                Log.Info("[MyTrailers] Playback OK.", strPlay);
                g_Player.ShowFullScreenWindow();
                g_Player.FullScreen = true;
            }
            else
            {
                Log.Info("[MyTrailers] Unable to play {0}", strPlay);
                GUIDialogNotify dlgOk = (GUIDialogNotify)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_DIALOG_NOTIFY);
                dlgOk.SetHeading("ERROR");
                dlgOk.SetText("Unable to play the selected video trailer. Please try again later.");
                dlgOk.DoModal(GUIWindowManager.ActiveWindow);

                resetPlayback();

            }
        }

        private void onShowDialogNoData()
        {
            GUIDialogNotify dlgOk = (GUIDialogNotify)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_DIALOG_NOTIFY);
            dlgOk.SetHeading("ERROR");
            dlgOk.SetText("No data available. Please try again later.");
            dlgOk.DoModal(GUIWindowManager.ActiveWindow);
        }

        /// <summary>
        /// The properties are written on a separate thread so the two-second wait in
        /// UpdatePlaybackInfo does not block the player event.
        /// </summary>
        private void OnPlayBackStarted(g_Player.MediaType type, string filename)
        {
            if (!_playingTrailer)
                return;

            Thread updateThread = new Thread(new ThreadStart(UpdatePlaybackInfo));
            updateThread.Start();
        }

        private void OnPlayBackStopped(g_Player.MediaType type, int stoptime, string filename)
        {
            if (_playingTrailer)
                resetPlayback();
        }

        private void OnPlayBackEnded(g_Player.MediaType type, string filename)
        {
            if (_playingTrailer)
                resetPlayback();
        }

        private void resetPlayback()
        {
            _playingTrailer = false;
        }

        /// <summary>
        /// Waits, then overwrites the #Play.Current properties with trailer data. Example: title
        /// "Alpha", video "Trailer 1", quality HD720 gives "Alpha - Trailer 1 (HD 720P)".
        /// </summary>
        private void UpdatePlaybackInfo()
        {
            // Let MediaPortal update the GUI
            Thread.Sleep(2000);

            // Now update our properties            
            if (_selectedTrailer != null)
            {
                SetProperty("#Play.Current.Title", _selectedTrailer.Title + " - " + _selectedVideo.Label + " (" + videoQualityToString(_selectedVideoSize) + ")");
                SetProperty("#Play.Current.Genre", _selectedTrailer.Genres.ToString());
                SetProperty("#Play.Current.Plot", _selectedTrailer.Description);
                SetProperty("#Play.Current.Thumb", _selectedTrailer.Poster);
                SetProperty("#Play.Current.Year", _selectedTrailer.Year.ToString());
                SetProperty("#Play.Current.Director", _selectedTrailer.Director);
                SetProperty("#Play.Current.Cast", _selectedTrailer.Cast.ToString());
            }
        }

        /// <summary>
        /// Labels shown in the quality dialog and in the play title; values not listed map to
        /// "Unknown".
        /// </summary>
        private static string videoQualityToString(VideoQuality q)
        {
            switch (q)
            {
                case VideoQuality.HD: return "HD";
                case VideoQuality.SD: return "SD";
                case VideoQuality.FULLHD:
                    return "HD 1080P";
                case VideoQuality.HD720: return "HD 720P";
                case VideoQuality.HD480: return "HD 480P";
                case VideoQuality.LARGE: return "Large";
                case VideoQuality.MEDIUM: return "Medium";
                case VideoQuality.SMALL: return "Small";
                default: return "Unknown";
            }
        }

        /// <summary>
        /// Reverse of videoQualityToString by exact text match; any other label gives
        /// VideoQuality.UNKNOWN.
        /// </summary>
        private static VideoQuality stringToVideoQuality(string label)
        {
            if (label == "HD")
                return VideoQuality.HD;
            if (label == "SD")
                return VideoQuality.SD;
            if (label == "HD 1080P")
                return VideoQuality.FULLHD;
            if (label == "HD 720P")
                return VideoQuality.HD720;
            if (label == "HD 480P")
                return VideoQuality.HD480;
            if (label == "Large")
                return VideoQuality.LARGE;
            if (label == "Medium")
                return VideoQuality.MEDIUM;
            if (label == "Small")
                return VideoQuality.SMALL;

            return VideoQuality.UNKNOWN;
        }
         
        #endregion

        #region Search/Keyboard Functions

        /// <summary>
        /// Opens the virtual keyboard on the given text. Only a confirmed entry overwrites strLine
        /// and returns true; a missing keyboard window or a cancel returns false and leaves strLine
        /// unchanged.
        /// </summary>
        protected bool GetKeyboard(ref string strLine)
        {
            VirtualKeyboard keyboard = (VirtualKeyboard)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_VIRTUAL_KEYBOARD);
            if (null == keyboard)
                return false;

            keyboard.Reset();
            keyboard.Text = strLine;
            keyboard.DoModal(GetID);
            if (keyboard.IsConfirmed)
            {
                strLine = keyboard.Text;
                return true;
            }

            return false;
        }
        #endregion

        #endregion

    }
}

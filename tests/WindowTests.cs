/*
 * Drives the GUITrailers window through the MediaPortal stubs as a user would. Moves and clicks go
 * straight to OnAction, while dialog answers are queued with SendThreadCallback and queue
 * themselves again until a dialog is routed. Each test gets a fresh window, initialised from the
 * skin folder, added to the manager and activated, after the constructor runs off anything earlier
 * tests left on the static queue. Lists are read from facade 50, or from list 4 on a game's page,
 * and buttons are pressed by focusing them and sending select.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using MediaPortal.GUI.Library;
using MediaPortal.Player;
using Xunit;
using Action = MediaPortal.GUI.Library.Action;

namespace MediaPortal.Plugins.Trailers.Tests
{
    /// <summary>
    /// What the window does, with the window joined as the example host joins it.
    /// </summary>
    public class WindowTests : IClassFixture<Site>
    {
        private readonly Site _site;
        private readonly GUITrailers _window = new GUITrailers();

        public WindowTests(Site site)
        {
            _site = site;
            // Runs off the queued input that earlier tests left on the shared static queue, so it
            // cannot act on this test's window or dialogs.
            while (GUIWindowManager.Process())
            {
            }
            GUIGraphicsContext.Skin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "skin");
            Assert.True(_window.Init());
            GUIWindowManager.Add(_window);
            // ActivateWindow calls the window's OnPageLoad through the manager; nothing else runs
            // before the first test reads the root, so its 7 entries come from this page load.
            GUIWindowManager.ActivateWindow(_window.GetID);
        }

        private GUIFacadeControl facade
        {
            get { return (GUIFacadeControl)_window.GetControl(50); }
        }

        private string labels(GUIListControl list)
        {
            return string.Join("|", Enumerable.Range(0, list.Count).Select(i => list[i].Label));
        }

        private static string property(string name)
        {
            return GUIPropertyManager.GetProperty(name);
        }

        private void act(Action.ActionType type)
        {
            _window.OnAction(new Action(type));
        }

        private void key(char c)
        {
            _window.OnAction(new Action(new Key(c), Action.ActionType.ACTION_KEY_PRESSED));
        }

        /// <summary>
        /// Hands the user's answer (a row, or B for Back) to the next dialog once it shows.
        /// </summary>
        private static void answer(char row)
        {
            GUIWindowManager.SendThreadCallback(() =>
            {
                // With no dialog yet, the same answer is queued again behind whatever input comes
                // first.
                if (GUIWindowManager.RoutedWindow < 0)
                    answer(row);
                else
                    GUIWindowManager.GetWindow(GUIWindowManager.RoutedWindow).OnAction(row == 'B'
                        ? new Action(Action.ActionType.ACTION_PREVIOUS_MENU)
                        : new Action(new Key(row), Action.ActionType.ACTION_KEY_PRESSED));
            });
        }

        private void press(int buttonId)
        {
            // FocusControl sets Focus on this id and clears it on every other control, so the
            // select action reaches OnClicked for this button.
            GUIControl.FocusControl(_window.GetID, buttonId);
            act(Action.ActionType.ACTION_SELECT_ITEM);
        }

        private void open(string label)
        {
            // While the facade is hidden, as on a game's page, items are chosen in list control 4
            // instead.
            GUIListControl list = facade.Visible ? facade : (GUIListControl)_window.GetControl(4);
            int index = Enumerable.Range(0, list.Count).First(i => list[i].Label == label);
            // When a button holds the focus, a first move up hands the focus to the first visible
            // list; the loops then step one row at a time, and each step raises the selected
            // item's OnItemSelected.
            act(Action.ActionType.ACTION_MOVE_UP);
            while (list.SelectedListItemIndex > index)
                act(Action.ActionType.ACTION_MOVE_UP);
            while (list.SelectedListItemIndex < index)
                act(Action.ActionType.ACTION_MOVE_DOWN);
            act(Action.ActionType.ACTION_SELECT_ITEM);
        }

        [Fact]
        public void OpenShowsTheProviderRoot()
        {
            Assert.Equal(7, facade.Count);
            Assert.Equal("Latest: Xbox 360", facade[2].Label);
            Assert.Equal("Source: GT GameTrailers.Com", property("#MyTrailers.Provider"));
        }

        [Fact]
        public void BrowseListsACategorysGames()
        {
            open("Latest: Xbox 360");
            Assert.Equal("..|Iron Valley|Star Harbor|Paper Fists", labels(facade));
            // The category has 4 rows with "..", but #itemcount counts only the 3 games.
            Assert.Equal("Latest: Xbox 360", property("#view"));
            Assert.Equal("3 Objects", property("#itemcount"));
        }

        [Fact]
        public void DetailsShowAGameAndItsClips()
        {
            open("Latest: Xbox 360");
            open("Star Harbor");
            // Opening a game hides the facade, puts its details in properties and its clips in
            // list control 4.
            Assert.False(facade.Visible);
            Assert.Equal("Star Harbor", property("#MyTrailers.Details.Title"));
            Assert.Equal("Harbor Works", property("#MyTrailers.Details.Director"));
            Assert.Equal("Bright Lantern", property("#MyTrailers.Details.Studio"));
            Assert.Equal("Strategy, Real-Time", property("#MyTrailers.Details.Genre"));
            Assert.Equal("xb360", property("#MyTrailers.Details.Cast"));
            // Compared through ToShortDateString, so the expected text follows the current
            // culture's date format.
            Assert.Equal(new DateTime(2009, 3, 3).ToShortDateString(), property("#MyTrailers.Details.ReleaseDate"));
            Assert.Equal("Launch Trailer|Gameplay Demo", labels((GUIListControl)_window.GetControl(4)));
        }

        [Fact]
        public void PlayAClipInTheChosenQuality()
        {
            open("Latest: Xbox 360");
            open("Star Harbor");
            // Queued before the click: the quality dialog gets Back, so nothing plays and
            // CurrentFile stays null.
            answer('B');
            open("Launch Trailer");
            Assert.Null(g_Player.CurrentFile);

            // Row 2 gives SD, as the expected URL shows.
            answer('2');
            open("Launch Trailer");
            Assert.Equal("http://trailers.gametrailers.com/gt_vault/star_harbor_launch_sd.wmv", g_Player.CurrentFile);
            Assert.Equal((int)GUIWindow.Window.WINDOW_FULLSCREEN_VIDEO, GUIWindowManager.ActiveWindow);
            // #Play.Current.Title is read only after 2.5 seconds; the test does not expect it at
            // the moment playback starts.
            Thread.Sleep(2500);
            Assert.Equal("Star Harbor - Launch Trailer (SD)", property("#Play.Current.Title"));

            // Stop goes back through ShowPreviousWindow, which runs the window's page load again,
            // and the asserts check that this keeps the game's page instead of going to the root.
            g_Player.Stop();
            Assert.Equal(_window.GetID, GUIWindowManager.ActiveWindow);
            Assert.False(facade.Visible);
            Assert.Equal("Launch Trailer|Gameplay Demo", labels((GUIListControl)_window.GetControl(4)));
        }

        [Fact]
        public void BackReturnsToThePreviousPageCancelsALoadAndLeavesAtTheRoot()
        {
            open("Latest: Xbox 360");
            // Queued rather than sent, so this Back runs while the next open starts loading Iron
            // Valley's details; it cancels that load and the list stays, with Iron Valley
            // selected.
            GUIWindowManager.OnNewAction(new Action(Action.ActionType.ACTION_PREVIOUS_MENU));
            open("Iron Valley");
            Assert.True(facade.Visible);
            Assert.Equal("Iron Valley", facade.SelectedListItem.Label);

            open("Iron Valley");
            Assert.Equal("Action, Horror", property("#MyTrailers.Details.Genre"));
            // Back from a game's page returns to the category with that game still selected.
            act(Action.ActionType.ACTION_PREVIOUS_MENU);
            Assert.Equal("..|Iron Valley|Star Harbor|Paper Fists", labels(facade));
            Assert.Equal("Iron Valley", facade.SelectedListItem.Label);

            // ".." goes up to the root and selects the category it came from again; Back at the
            // root leaves for the home window.
            open("..");
            Assert.Equal("Latest: Xbox 360", facade.SelectedListItem.Label);
            act(Action.ActionType.ACTION_PREVIOUS_MENU);
            Assert.Equal((int)GUIWindow.Window.WINDOW_HOME, GUIWindowManager.ActiveWindow);
        }

        [Fact]
        public void NumberKeysFilterTheList()
        {
            open("Latest: Xbox 360");
            // Only Iron Valley is kept: of the three names, only its keypad encoding has a 5, from
            // the two l's in Valley.
            key('5');
            Assert.Equal("..|Iron Valley", labels(facade));
            // The count shows 1 game listed and 2 filtered out.
            Assert.Equal("1 Objects (+2 Filtered)", property("#itemcount"));
            key('*');
            Assert.Equal(4, facade.Count);

            key('5');
            // With a filter set, the first Back only clears it, which is why 4 rows remain instead
            // of 2; the second Back leaves for the 7-entry root.
            act(Action.ActionType.ACTION_PREVIOUS_MENU);
            Assert.Equal(4, facade.Count);
            act(Action.ActionType.ACTION_PREVIOUS_MENU);
            Assert.Equal(7, facade.Count);
        }

        [Fact]
        public void TheViewButtonCyclesTheLayouts()
        {
            string[] views = { "View: Icons", "View: Large Icons", "View: Filmstrip", "View: List" };
            GUIFacadeControl.Layout[] layouts = { GUIFacadeControl.Layout.SmallIcons, GUIFacadeControl.Layout.LargeIcons, GUIFacadeControl.Layout.Filmstrip, GUIFacadeControl.Layout.List };
            // Each press of button 2 moves to the next layout and relabels the button; starting
            // from List, four presses come back to List.
            for (int i = 0; i < views.Length; i++)
            {
                press(2);
                Assert.Equal(views[i], ((GUIButtonControl)_window.GetControl(2)).Label);
                Assert.Equal(layouts[i], facade.CurrentLayout);
            }
        }

        [Fact]
        public void SortByNameOrDateAndTurnTheOrder()
        {
            open("Latest: Xbox 360");
            // Row 1 of the sort dialog sorts by name, giving the alphabetical order asserted
            // below.
            answer('1');
            press(3);
            Assert.Equal("..|Iron Valley|Paper Fists|Star Harbor", labels(facade));
            ((GUISortButtonControl)_window.GetControl(3)).ToggleOrder();
            Assert.Equal("..|Star Harbor|Paper Fists|Iron Valley", labels(facade));

            answer('2');
            press(3);
            Assert.Equal("Sort by: Release Date", ((GUIButtonControl)_window.GetControl(3)).Label);
            // ".." stays first under the date sort as well.
            Assert.Equal("..", facade[0].Label);
        }

        [Fact]
        public void RefreshReloadsTheListFromTheSite()
        {
            open("Latest: Xbox 360");
            open("..");
            // With the site down, opening the category again still shows the cached 4 rows; only
            // Refresh, button 5, reloads it and gets an empty category.
            _site.Reachable = false;
            try
            {
                open("Latest: Xbox 360");
                Assert.Equal(4, facade.Count);
                press(5);
                Assert.Equal("..", labels(facade));
            }
            finally
            {
                _site.Reachable = true;
            }
        }

        [Fact]
        public void ChooseAProviderShowsItsRoot()
        {
            open("Latest: Xbox 360");
            // Button 6 opens the provider dialog; row 1 picks GT GameTrailers.Com, and the window
            // shows that provider's 7-entry root.
            answer('1');
            press(6);
            Assert.Equal(7, facade.Count);
            Assert.Equal("GT GameTrailers.Com", property("#view"));
            Assert.Equal("Source: GT GameTrailers.Com", property("#MyTrailers.Provider"));
        }

        [Fact]
        public void TheSiteUnreachableGivesAnEmptyCategoryAndNoDataForAGame()
        {
            open("Latest: Xbox 360");
            _site.Reachable = false;
            try
            {
                answer('B');
                open("Star Harbor");
                // Process returning false means the queued Back was used, so a dialog came up for
                // the failed load and the list stays shown.
                Assert.False(GUIWindowManager.Process());
                Assert.True(facade.Visible);

                open("..");
                // Latest: PC was not loaded earlier, so with the site down it opens with only
                // "..".
                open("Latest: PC");
                Assert.Equal("..", labels(facade));
            }
            finally
            {
                _site.Reachable = true;
            }
        }
    }
}

/*
 * Checks the Gametrailers provider end to end against the loopback Site fixture: through
 * TrailerData it lists a platform's games, reads a game's details and clip URLs, and gets an empty
 * list or null when the site is down. xUnit builds the Site once for the class but builds the
 * class again for each test. So every test calls TrailersPlugin.Initialize() and starts from a
 * fresh TrailerData, while the proxy that Site sets is shared by all of them.
 */
using System;
using System.Linq;
using Xunit;

namespace MediaPortal.Plugins.Trailers.Tests
{
    public class GametrailersTests : IClassFixture<Site>
    {
        private readonly Site _site;
        private readonly TrailerData _data;

        public GametrailersTests(Site site)
        {
            _site = site;
            TrailersPlugin.Initialize();
            _data = new TrailerData() { SelectProvider = "1" };
        }

        [Fact]
        public void APlatformListsEachOfItsGamesOnceNewestFirst()
        {
            Index index = _data.GetIndex("xb360", true);
            // The expected keys are not in numeric order; this order is what the test name calls
            // newest first, with each game listed once.
            Assert.Equal(new[] { "1002", "1001", "1003" }, index.Select(i => i.Key));
            Assert.Equal(new[] { "Iron Valley", "Star Harbor", "Paper Fists" }, index.Select(i => i.Label));
        }

        [Fact]
        public void AGamesDetailsComeFromItsPageAndClips()
        {
            Trailer game = _data.GetDetails("1001");
            Assert.Equal("Bright Lantern", game.Studio);
            Assert.Equal("Harbor Works", game.Director);
            Assert.Equal("Strategy, Real-Time", game.Genres.ToString());
            Assert.Equal("xb360", game.Cast.ToString());
            Assert.Equal(new DateTime(2009, 3, 3), game.ReleaseDate);
            Assert.Equal(new[] { "Launch Trailer", "Gameplay Demo" }, game.Media.Select(v => v.Label));
            Video launch = game.Media["Launch Trailer"];
            // Each clip holds one URL for each VideoQuality, and here the HD and SD links differ
            // only in their suffix.
            Assert.Equal("http://trailers.gametrailers.com/gt_vault/star_harbor_launch_hd.wmv", launch.Size[VideoQuality.HD].OriginalString);
            Assert.Equal("http://trailers.gametrailers.com/gt_vault/star_harbor_launch_sd.wmv", launch.Size[VideoQuality.SD].OriginalString);

            // Game 1004 must give DateTime.MinValue as its release date and game 1005 exactly one
            // clip, so both cases have to be read without failing.
            Assert.Equal(DateTime.MinValue, _data.GetDetails("1004").ReleaseDate);
            Assert.Equal(new[] { "Gameplay Trailer" }, _data.GetDetails("1005").Media.Select(v => v.Label));
        }

        [Fact]
        public void TheSiteUnreachableGivesAnEmptyListAndNoDetails()
        {
            // The finally puts the proxy back, because the fixture and WebRequest.DefaultWebProxy
            // are shared with the class's later tests.
            _site.Reachable = false;
            try
            {
                Assert.Empty(_data.GetIndex("pc", true));
                // A failed read gives different results for the two calls: an empty index but null
                // details.
                Assert.Null(_data.GetDetails("1006"));
            }
            finally
            {
                _site.Reachable = true;
            }
        }
    }
}

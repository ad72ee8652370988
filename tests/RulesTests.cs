/*
 * Checks plugin rules that need no site: the list comparer, NumPadEncode, and how TrailerData
 * caches, cancels and fails. For the last three, TestProvider is the only entry in
 * TrailersPlugin.Providers. TestProvider counts its GetIndex calls and can hold them on its
 * Release event, which lets a test keep a load running, and its GetDetails always throws. data()
 * clears and refills a static list, so these tests rely on the assembly's disabled test
 * parallelization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MediaPortal.GUI.Library;
using MediaPortal.Plugins.Trailers.Providers;
using Xunit;

namespace MediaPortal.Plugins.Trailers.Tests
{
    public class RulesTests
    {
        private class TestProvider : TrailerProviderBase
        {
            public int Calls;
            /// <summary>
            /// Release starts set, so GetIndex returns at once unless a test resets it; while it is
            /// reset, Wait blocks the loading call until Set.
            /// </summary>
            public ManualResetEventSlim Release = new ManualResetEventSlim(true);

            public override string ProviderId() { return "9"; }
            public override string ProviderName() { return "Test"; }
            public override string ProviderImage() { return ""; }
            public override Index GetIndex() { return new Index(); }

            public override Index GetIndex(string key)
            {
                // Counted with Interlocked because the call runs off the test's thread: in the
                // cancel test, GetIndex returns to the test while this call is still waiting.
                Interlocked.Increment(ref Calls);
                Release.Wait();
                return new Index() { new IndexItem(key, key, false) };
            }

            public override Trailer GetDetails(string key)
            {
                throw new InvalidOperationException("no details");
            }
        }

        private static TrailerData data(TestProvider provider)
        {
            TrailersPlugin.Providers.Clear();
            TrailersPlugin.Providers.Add(provider);
            return new TrailerData() { SelectProvider = "1" };
        }

        [Fact]
        public void ComparerKeepsParentFirstAndOrdersEachMethodBothWays()
        {
            // The ".." item has no AlbumInfoTag, and every sort below expects it first, in both
            // directions.
            Func<string, int, int, GUIListItem> item = (label, day, year) => new GUIListItem(label)
            {
                AlbumInfoTag = new Trailer() { ReleaseDate = new DateTime(2009, 3, day), Year = year }
            };
            List<GUIListItem> items = new List<GUIListItem>() { item("b", 1, 2007), new GUIListItem(".."), item("C", 3, 2005), item("a", 2, 2006) };

            Func<GUIListItemTrailerComparer.SortMethod, bool, string> sorted = (method, ascending) =>
            {
                items.Sort(new GUIListItemTrailerComparer(method, ascending));
                return string.Join(" ", items.Select(i => i.Label));
            };
            // Title order ignores case: "C" follows "b", whereas an ordinal compare would put "C"
            // (67) before "a" (97).
            Assert.Equal(".. a b C", sorted(GUIListItemTrailerComparer.SortMethod.Title, true));
            Assert.Equal(".. C b a", sorted(GUIListItemTrailerComparer.SortMethod.Title, false));
            // Days 1, 2, 3 go to b, a, C while years run 2007, 2006, 2005. So ReleaseDate
            // ascending gives "b a C" and Year ascending the reverse, "C a b", and the two methods
            // cannot pass by agreeing.
            Assert.Equal(".. b a C", sorted(GUIListItemTrailerComparer.SortMethod.ReleaseDate, true));
            Assert.Equal(".. C a b", sorted(GUIListItemTrailerComparer.SortMethod.ReleaseDate, false));
            Assert.Equal(".. C a b", sorted(GUIListItemTrailerComparer.SortMethod.Year, true));
            Assert.Equal(".. b a C", sorted(GUIListItemTrailerComparer.SortMethod.Year, false));
        }

        [Fact]
        public void NumPadEncodeTurnsLettersIntoKeypadDigits()
        {
            // Letters become phone keypad digits: abc 2, def 3, ghi 4, jkl 5, mno 6, pqrs 7, tuv
            // 8, wxyz 9.
            Assert.Equal("22233344455566677778889999", Common.Utils.NumPadEncode("abcdefghijklmnopqrstuvwxyz"));
            Assert.Equal("9999", Common.Utils.NumPadEncode("wxYZ"));
            // Digits, spaces and other characters, including a non-ASCII one, pass through
            // unchanged.
            Assert.Equal("4766 3: (#§*) 1", Common.Utils.NumPadEncode("Iron 3: (#§*) 1"));
        }

        [Fact]
        public void DataIsCachedPerKeyUntilReloaded()
        {
            TestProvider provider = new TestProvider();
            TrailerData trailerData = data(provider);

            // The first call loads and the second, passing true, is served from the cache, so
            // Calls stays 1; passing false reloads and makes it 2.
            Assert.Equal("pc", trailerData.GetIndex("pc", true)[0].Key);
            trailerData.GetIndex("pc", true);
            Assert.Equal(1, provider.Calls);
            trailerData.GetIndex("pc", false);
            Assert.Equal(2, provider.Calls);
        }

        [Fact]
        public void CancelDataStopsTheWaitOnlyWhileALoadRuns()
        {
            TestProvider provider = new TestProvider();
            TrailerData trailerData = data(provider);
            // With no load running there is nothing to stop, so CancelData returns false.
            Assert.False(trailerData.CancelData());

            // With Release reset, the provider's GetIndex blocks. For cancelled to become true,
            // the queued callback must run while GetIndex("pc") is waiting, so the load's wait has
            // to take input from GUIWindowManager's queue.
            provider.Release.Reset();
            bool cancelled = false;
            GUIWindowManager.SendThreadCallback(() => cancelled = trailerData.CancelData());
            Assert.Null(trailerData.GetIndex("pc", true));
            Assert.True(cancelled);
            Assert.True(trailerData.Cancelled);
            // The provider's call is still blocked: cancelling ends the wait for the call, not the
            // call itself.
            Assert.False(provider.Release.IsSet);

            // The next load of the key waits for the cancelled call, and clears Cancelled.
            provider.Release.Set();
            Assert.Equal("pc", trailerData.GetIndex("pc", true)[0].Key);
            Assert.False(trailerData.Cancelled);
            // Calls is still 1, so the result comes from the call that was cancelled and not from
            // a second provider call.
            Assert.Equal(1, provider.Calls);
        }

        [Fact]
        public void AFailingProviderGivesNull()
        {
            // TestProvider.GetDetails throws InvalidOperationException; the test expects
            // TrailerData to catch it and return null.
            Assert.Null(data(new TestProvider()).GetDetails("1"));
        }
    }
}

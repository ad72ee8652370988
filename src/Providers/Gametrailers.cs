/*
 * Builds a game trailer list from a GameTrailers RSS feed and fills in one game's details by
 * scraping the game page and each clip page. fetchIndex picks a feed URL from the index key, and
 * getRSSTrailerIndex calls Trailers.Set for every item's gameID and returns the distinct ids in
 * feed order. fetchIndex then reads each Trailer back through the Trailers indexer to label the
 * index items, so getRSSTrailerIndex must run first. fetchDetails reads a per-game feed, scrapes
 * the first item's game page for metadata, and turns every item into a Video keyed by its cleaned
 * title, with links from getMovieUri.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;

namespace MediaPortal.Plugins.Trailers.Providers
{
    public class Gametrailers : TrailerProviderBase
    {
        const string urlBase = "http://www.gametrailers.com/rssgenerate.php?";
        /// <summary>
        /// Bound to the prefix exInfo in both feed readers so XPath can reach gameID, gameName,
        /// gameURL, movieTitle, image and fileType.
        /// </summary>
        const string xmlNamespace = "http://www.gametrailers.com/rssexplained.php";

        // order by newest
        const string urlRSSLatest150 = "http://www.gametrailers.com/rssgenerate.php??s1=&type[trailer]=on&vidformat[wmv]=on&quality[hd]=on&quality[sd]=on&orderby=newest&limit=150";
        const string urlRSSLatest150_mov = "http://www.gametrailers.com/rssgenerate.php??s1=&type[trailer]=&vidformat[mov]=on&quality[hd]=on&quality[sd]=on&orderby=newest&limit=150";

        // game id parameter for details.
        const string urlDetails = "http://www.gametrailers.com/rssgenerate.php?vidformat[wmv]=on&vidformat[mov]=on&game1id=";

        // video url base.
        const string urlVideo = "http://trailers.gametrailers.com/gt_vault/";

        public override string ProviderId()
        {
            return "2";
        }

        public override string ProviderName()
        {
            return "GT GameTrailers.Com";
        }

        public override string ProviderImage()
        {
            return "";
        }

        public override Index GetIndex()
        {
            // Only "/latest" has its own feed URL in fetchIndex; every other key here is inserted
            // into the favplats parameter of the general feed URL.
            return new Index()
            {
                new IndexItem("Featured: Latest","/latest",true),
                new IndexItem("Latest: PC","pc",true),
                new IndexItem("Latest: Xbox 360", "xb360",true),
                new IndexItem("Latest: Sony PS3","ps3",true),
                new IndexItem("Latest: Sony PSP","psp",true),
                new IndexItem("Latest: Nintendo Wii","wii",true),
                new IndexItem("Latest: Nintendo DS","ds",true)
            };
        }

        public override Index GetIndex(string key)
        {
            return fetchIndex(key);
        }

        public override Trailer GetDetails(string key)
        {
            return fetchDetails(key);
        }

        private Index fetchIndex(string key)
        {
            Index index = new Index();

            string url = String.Empty;

            // For key "ps3" the default branch yields the general latest feed ending in
            // "&favplats[ps3]=ps3".
            switch (key)
            {
                case "/latest":
                    url = urlRSSLatest150;
                    break;

                default:
                    url = "http://www.gametrailers.com/rssgenerate.php??s1=&type[trailer]=on&vidformat[wmv]=on&quality[hd]=on&quality[sd]=on&orderby=newest&limit=150&favplats[" + key + "]=" + key;
                    break;

            }

            List<string> ids = getRSSTrailerIndex(url);

            // A null list means the feed could not be loaded; the caller gets an empty index
            // rather than null.
            if (ids == null)
                return index;

            foreach (string id in ids)
            {
                // The title comes from getRSSTrailerIndex, but Thumb is never set there, so it is
                // whatever the stored Trailer already holds.
                Trailer trailer = this.Trailers[id];

                IndexItem item = new IndexItem();
                item.Key = id;
                item.Label = trailer.Title;
                item.Image = trailer.Thumb;
                index.Add(item);
            }

            return index;
        }

        private List<string> getRSSTrailerIndex(string url)
        {
            List<string> ids = new List<string>();

            XmlNode elm = GetXml(url);

            if (elm == null)
            {
                MediaPortal.GUI.Library.Log.Error("[MyTrailers][Gametrailers] No RSS Found.");
                return null;
            }

            // The manager must share the document's name table for the exInfo prefix to resolve in
            // SelectSingleNode.
            XmlNamespaceManager ns = new XmlNamespaceManager(elm.OwnerDocument.NameTable);
            ns.AddNamespace("exInfo", xmlNamespace);

            foreach (XmlNode x in elm.SelectNodes("//rss/channel/item"))
            {
                // Each item needs exInfo:gameID, guid and, for a new game, exInfo:gameName; if one
                // is missing, SelectSingleNode returns null and InnerText throws.
                string id = x.SelectSingleNode("exInfo:gameID",ns).InnerText;

                string number = x.SelectSingleNode("guid").InnerText;
                // Set runs for every item, including repeats of a game already seen.
                Trailer t = this.Trailers.Set(id);

                // Take note that GameTrailers is a list of video based on games
                // You can get multiple video for the same game
                // We are creating the list of GAMES with TRAILER within.
                // We prevent duplicate ID of games.
                
                if (!ids.Contains(id))
                {
                    ids.Add(id);
                    // Title and type are written only for a game's first item. Feed items for
                    // games 10, 10, 7 give ids [10, 7].
                    t.Title = x.SelectSingleNode("exInfo:gameName", ns).InnerText;
                    t.Type = Trailer.TrailerType.Game;
                }
            }

            return ids;
        }

        private Trailer fetchDetails(string key)
        {
            // The trailer is registered before the feed is fetched, so it stays in the collection
            // even when null is returned below.
            Trailer trailer = this.Trailers.Set(key);

            string url = urlDetails + key;

            XmlNode elm = GetXml(url);

            if (elm == null)
            {
                MediaPortal.GUI.Library.Log.Error("[MyTrailers][Gametrailers] No Details RSS Found.");
                return null;
            } 
            
            XmlNamespaceManager ns = new XmlNamespaceManager(elm.OwnerDocument.NameTable);
            ns.AddNamespace("exInfo", xmlNamespace);

            XmlNodeList items = elm.SelectNodes("//rss/channel/item");

            // With no items, page scraping is skipped and the trailer comes back with no new
            // media.
            if( items.Count > 0 )
            {
                // Only the first item's gameURL is scraped, because every item in a per-game feed
                // is treated as the same game.
                string gameUrl = items[0].SelectSingleNode("exInfo:gameURL",ns).InnerText;

                string html = GetString(gameUrl);

                // Description
                Regex infoRx = new Regex(@"<div class=""Description"">(.+?)</div>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                // The lazy group with Singleline spans line breaks and stops at the first closing
                // div.
                Match infoMatch = infoRx.Match(html);
                if (infoMatch.Success)
                    trailer.Description = infoMatch.Groups[1].Value.Trim();

                // Studio
                infoRx = new Regex(@"Publisher:</span>.+?gamepage_gameinfo_normal_link"">(.*?)</a></span>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                // The publisher is stored as Studio.
                infoMatch = infoRx.Match(html);
                if (infoMatch.Success)
                    trailer.Studio = infoMatch.Groups[1].Value.Trim();

                // Director / Developer
                infoRx = new Regex(@"Developer:</span>.+?gamepage_gameinfo_normal_link"">(.*?)</a></span>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                // The developer is stored as Director.
                infoMatch = infoRx.Match(html);
                if (infoMatch.Success)
                    trailer.Director = infoMatch.Groups[1].Value.Trim();

                // Release Date
                infoRx = new Regex(@"Release\sDate:</span>.+?gameinfo_normal_text"">(.+?)</span>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                infoMatch = infoRx.Match(html);
                if (infoMatch.Success)
                {
                    try
                    {
                        // Single-digit month and day are accepted. A null provider means the
                        // current culture, and a parse failure leaves ReleaseDate unchanged.
                        trailer.ReleaseDate = DateTime.ParseExact(infoMatch.Groups[1].Value.Trim(), "M/d/yyyy", null);
                    }
                    catch
                    {
                    }
                }

                // Genres
                infoRx = new Regex(@"Genres:</span>.+?gameinfo_normal_text"">(.*?)</span>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                infoMatch = infoRx.Match(html);
                if (infoMatch.Success)
                {
                    string g = infoMatch.Groups[1].Value;
                    // "Action, Shooter" becomes two genres, "Action" and "Shooter", appended to
                    // whatever Genres already holds.
                    string[] gsplit = g.Split(',');
                    foreach(string x in gsplit){
                        trailer.Genres.Add(x.Trim());
                    }
                }

                // Platform
                infoRx = new Regex(@"plat_(.+?)_default\.gif", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                MatchCollection platformMatches = infoRx.Matches(html);

                foreach (Match platformMatch in platformMatches)
                {
                    // Platform names come from icon file names and go into Cast, one entry per
                    // matching icon, repeats included.
                    trailer.Cast.Add(platformMatch.Groups[1].Value);
                }
            }
            
            // we need to check all since it's game based,
            // the video file is stored separately on the plugin.
            foreach (XmlNode x in items)
            {
                string number = x.SelectSingleNode("guid").InnerText;
                string movtitle = x.SelectSingleNode("exInfo:movieTitle", ns).InnerText;
                string thumbnail = x.SelectSingleNode("exInfo:image", ns).InnerText;
                string pubDate = x.SelectSingleNode("pubDate").InnerText;
                string description = x.SelectSingleNode("description").InnerText;

                // The last three characters of pubDate are dropped and " -04" is appended, so
                // DateTime.Parse applies a fixed offset four hours behind UTC. An unparsable
                // string throws here.
                DateTime pubDateNice = DateTime.Parse(pubDate.Substring(0, pubDate.Length - 3) + " -04");
                
                // HD only when the title ends in " HD" or " HD (Cam)"; any other title counts as
                // SD.
                bool isHD = Regex.IsMatch(movtitle,@"\s(HD|HD \(Cam\))$",RegexOptions.IgnoreCase | RegexOptions.Singleline);

                VideoQuality quality = VideoQuality.SD;

                if (isHD)
                {
                    quality = VideoQuality.HD;
                    // " HD" is removed only when followed by the end or whitespace. "Launch HD
                    // (Cam)" becomes "Launch (Cam)" and "Launch HD" becomes "Launch", so the
                    // result matches its SD counterpart.
                    movtitle = Regex.Replace(movtitle,@"\sHD(?=$|\s)","",RegexOptions.IgnoreCase | RegexOptions.Singleline);
                }

                // Keying by the trimmed, HD-stripped title merges the SD and HD items of one clip
                // into a single Video with separate Size slots.
                Video movie = trailer.Media.Set(movtitle.Trim());

                movie.Date = pubDateNice;
                movie.Thumb = thumbnail;
                movie.Description = description;

                foreach (XmlNode mov in x.SelectNodes("exInfo:fileType[type='wmv']",ns))
                {
                    // Each wmv fileType costs one page fetch, and each one with a video link
                    // overwrites the same quality slot, so the last such fileType wins.
                    Uri uri = getMovieUri(mov.SelectSingleNode("link").InnerText);
                    // A null result leaves any link already in that quality slot in place.
                    if (uri != null)
                        movie.Size[quality] = uri;
                }

                // A clip with no video link in any quality has nothing to play and is not listed.
                if (movie.Size.Count == 0)
                    trailer.Media.Remove(movie);
            }

            return trailer;
        }

        private Uri getMovieUri(string url)
        {
            string html = GetString(url);

            // The lookahead ends the match before the closing double quote, so the value is the
            // bare URL. The unescaped dots match any character.
            Regex uriRx = new Regex(@"http://trailers.gametrailers.com/gt_vault/(.+?)(?=\"")",RegexOptions.IgnoreCase | RegexOptions.Singleline);
            MatchCollection uriMatch = uriRx.Matches(html);

            string videoLink = string.Empty;

            // Only the first match is used, even when the page holds several vault links.
            if (uriMatch.Count > 0)
                // get 1st instance only.
                videoLink = uriMatch[0].Value;

            // With no vault link on the page there is no video: null.
            if (videoLink.Length == 0)
                return null;

            // Uri throws UriFormatException if the scraped text is not a valid absolute URI.
            return new Uri(videoLink);
        }

    }
}

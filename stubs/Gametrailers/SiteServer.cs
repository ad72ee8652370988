// Stand-in for the trailer site, which is gone: serves its RSS feeds, game pages and clip pages,
// computed from catalogue.xml, to the plugin through the http_proxy setting.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace GametrailersSite
{
    public class SiteServer
    {
        private const string site = "http://www.gametrailers.com";
        private static readonly XNamespace exInfo = "http://www.gametrailers.com/rssexplained.php";

        private readonly XElement _catalogue;
        private TcpListener _listener;

        public SiteServer(string cataloguePath)
        {
            _catalogue = XElement.Load(cataloguePath);
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Listens on 127.0.0.1 (port 0 takes a free one).
        /// </summary>
        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        public static void Main(string[] args)
        {
            SiteServer server = new SiteServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.xml"));
            server.Start(int.Parse(args[0]));
            Console.WriteLine("Trailer site stand-in on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        private void listen()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(delegate { serve(client); });
                }
            }
            catch (SocketException)
            {
                // Stopped.
            }
        }

        private void serve(TcpClient client)
        {
            using (client)
            try
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] requestLine = (reader.ReadLine() ?? string.Empty).Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                if (requestLine.Length < 2)
                    return;
                string url = requestLine[1];
                if (url.StartsWith("/"))
                    url = site + url;

                string contentType;
                string body = answer(url, out contentType);
                Console.WriteLine("{0} {1} {2}", requestLine[0], url, body == null ? 404 : 200);

                byte[] content = Encoding.UTF8.GetBytes(body ?? "Not found");
                string head = string.Format("HTTP/1.1 {0}\r\nContent-Type: {1}; charset=utf-8\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
                    body == null ? "404 Not Found" : "200 OK", contentType, content.Length);
                byte[] header = Encoding.ASCII.GetBytes(head);
                stream.Write(header, 0, header.Length);
                stream.Write(content, 0, content.Length);
            }
            catch (IOException)
            {
                // The client went away.
            }
        }

        /// <summary>
        /// The feed or page for this URL, or null (404).
        /// </summary>
        private string answer(string url, out string contentType)
        {
            contentType = "text/html";
            int q = url.IndexOf('?');
            string path = q < 0 ? url : url.Substring(0, q);
            Dictionary<string, string> query = new Dictionary<string, string>();
            if (q >= 0)
            {
                foreach (string pair in url.Substring(q + 1).Split('&', '?'))
                {
                    string[] parts = pair.Split(new[] { '=' }, 2);
                    query[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
                }
            }

            if (path == site + "/rssgenerate.php")
            {
                contentType = "application/rss+xml";
                return feed(query);
            }

            string id = Path.GetFileNameWithoutExtension(path);
            if (path.StartsWith(site + "/game/"))
            {
                XElement game = _catalogue.Elements("game").FirstOrDefault(g => (string)g.Attribute("id") == id);
                return game == null ? null : gamePage(game);
            }
            if (path.StartsWith(site + "/player/"))
            {
                XElement clip = _catalogue.Descendants("clip").FirstOrDefault(c => (string)c.Attribute("guid") == id);
                return clip == null ? null : "<html><body><h1>" + (string)clip.Attribute("title") + "</h1>" +
                    (clip.Attribute("file") == null ? "" : "<a href=\"http://trailers.gametrailers.com/gt_vault/" + (string)clip.Attribute("file") + "\">Download</a>") + "</body></html>";
            }
            return null;
        }

        /// <summary>
        /// The clips of the games on the platform that favplats[...] names (all games without
        /// one), or of the game that game1id names; newest first, at most limit.
        /// </summary>
        private string feed(Dictionary<string, string> query)
        {
            string platform = query.Where(p => p.Key.StartsWith("favplats[")).Select(p => p.Value).FirstOrDefault();
            string gameId;
            query.TryGetValue("game1id", out gameId);
            string limitText;
            int limit = query.TryGetValue("limit", out limitText) ? int.Parse(limitText) : int.MaxValue;

            IEnumerable<XElement> clips = _catalogue.Elements("game")
                .Where(g => platform == null || ((string)g.Attribute("platforms")).Split(' ').Contains(platform))
                .Where(g => gameId == null || (string)g.Attribute("id") == gameId)
                .SelectMany(g => g.Elements("clip"))
                .OrderByDescending(c => date(c))
                .Take(limit);

            XElement channel = new XElement("channel", new XElement("title", "GameTrailers"), new XElement("link", site));
            foreach (XElement clip in clips)
            {
                XElement game = clip.Parent;
                channel.Add(new XElement("item",
                    new XElement("title", (string)game.Attribute("name") + ": " + (string)clip.Attribute("title")),
                    new XElement("guid", (string)clip.Attribute("guid")),
                    new XElement("pubDate", date(clip).ToString("ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture) + " EDT"),
                    new XElement("description", clip.Value),
                    new XElement(exInfo + "gameID", (string)game.Attribute("id")),
                    new XElement(exInfo + "gameName", (string)game.Attribute("name")),
                    new XElement(exInfo + "gameURL", site + "/game/" + (string)game.Attribute("id") + ".html"),
                    new XElement(exInfo + "movieTitle", (string)clip.Attribute("title")),
                    new XElement(exInfo + "image", (string)clip.Attribute("image")),
                    new XElement(exInfo + "fileType",
                        new XElement("type", "wmv"),
                        new XElement("link", site + "/player/" + (string)clip.Attribute("guid") + ".html"))));
            }
            return new XElement("rss", new XAttribute("version", "2.0"), new XAttribute(XNamespace.Xmlns + "exInfo", exInfo), channel).ToString();
        }

        private static DateTime date(XElement clip)
        {
            return DateTime.ParseExact((string)clip.Attribute("date"), "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }

        private static string gamePage(XElement game)
        {
            StringBuilder html = new StringBuilder("<html><body><h1>" + (string)game.Attribute("name") + "</h1>\n");
            html.Append("<div class=\"Description\">" + (string)game.Element("description") + "</div>\n");
            foreach (string field in new[] { "Publisher", "Developer" })
                html.Append("<span class=\"label\">" + field + ":</span> <span><a href=\"#\" class=\"gamepage_gameinfo_normal_link\">" +
                    (string)game.Attribute(field.ToLowerInvariant()) + "</a></span>\n");
            html.Append("<span class=\"label\">Release Date:</span> <span class=\"gameinfo_normal_text\">" + (string)game.Attribute("released") + "</span>\n");
            html.Append("<span class=\"label\">Genres:</span> <span class=\"gameinfo_normal_text\">" + (string)game.Attribute("genres") + "</span>\n");
            foreach (string platform in ((string)game.Attribute("platforms")).Split(' '))
                html.Append("<img src=\"/images/plat_" + platform + "_default.gif\" />\n");
            return html.Append("</body></html>").ToString();
        }
    }
}

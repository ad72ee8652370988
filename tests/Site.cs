/*
 * Runs the GametrailersSite catalogue server on loopback and points WebRequest.DefaultWebProxy at
 * it, so the tests' requests for the site's URLs are answered locally. Reachable switches the
 * proxy between that server and a port that was just freed, to model the site being down.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GametrailersSite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MediaPortal.Plugins.Trailers.Tests
{
    /// <summary>
    /// The site's replacement on a free loopback port, reached through the default proxy.
    /// </summary>
    public sealed class Site : IDisposable
    {
        private readonly SiteServer _server = new SiteServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.xml"));

        public Site()
        {
            _server.Start(0);
            Reachable = true;
        }

        public bool Reachable
        {
            set
            {
                int port = _server.Port;
                if (!value)
                {
                    // Port 0 lets the OS pick a free port, and stopping the listener at once
                    // leaves a port that refuses connections.
                    TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
                    closed.Start();
                    port = ((IPEndPoint)closed.LocalEndpoint).Port;
                    closed.Stop();
                }
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            }
        }

        public void Dispose()
        {
            _server.Stop();
        }
    }
}

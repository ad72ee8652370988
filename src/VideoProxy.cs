/*
 * Lets a player fetch videos whose requests a provider has to prepare. Start claims a free
 * loopback port and starts a listener thread. GetProxyUrl wraps a video URL in a local URL that
 * carries it in the url query. Each accepted request is served on the thread pool: the real URL is
 * fetched with PrepareRequest applied, and its body is copied back. GetProxyUrl only gives a
 * working address after Start has set the port.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MediaPortal.Plugins.Trailers
{
    /// <summary>
    /// A provider that needs its own requests to fetch a video (headers, cookies) prepares them.
    /// </summary>
    public interface IProxyHandler
    {
        void PrepareRequest(HttpWebRequest request);
    }

    /// <summary>
    /// A small local HTTP proxy: the player asks it for a video, and it fetches the video with the
    /// request prepared by the provider and streams it back.
    /// </summary>
    public class VideoProxy
    {
        private HttpListener _listener;
        private int _port;

        public IProxyHandler ProxyHandler;

        public VideoProxy(IProxyHandler handler)
        {
            ProxyHandler = handler;
        }

        public bool Started
        {
            get { return _listener != null && _listener.IsListening; }
        }

        public void Start()
        {
            // Port 0 makes the system pick a free port. The probe is stopped so that HttpListener
            // can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + _port + "/");
            _listener.Start();
            new Thread(listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            if (Started)
                _listener.Stop();
        }

        public string GetProxyUrl(string url)
        {
            return "http://127.0.0.1:" + _port + "/?url=" + Uri.EscapeDataString(url);
        }

        private void listen()
        {
            // Stop closes the listener, so GetContext throws and Started turns false, which ends
            // the loop.
            while (Started)
            {
                try
                {
                    HttpListenerContext context = _listener.GetContext();
                    ThreadPool.QueueUserWorkItem(delegate { serve(context); });
                }
                catch (Exception)
                {
                    // The listener was closed.
                }
            }
        }

        private void serve(HttpListenerContext context)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(context.Request.QueryString["url"]);
                // Any failure here, including a missing url parameter or a null ProxyHandler, is
                // caught below and answered with 502.
                ProxyHandler.PrepareRequest(request);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    context.Response.ContentType = response.ContentType;
                    // ContentLength is -1 when the upstream response gives no length; the local
                    // length is then left unset.
                    if (response.ContentLength >= 0)
                        context.Response.ContentLength64 = response.ContentLength;
                    response.GetResponseStream().CopyTo(context.Response.OutputStream);
                }
            }
            catch (Exception e)
            {
                MediaPortal.GUI.Library.Log.Error("[MyTrailers] Proxy request failed: {0}", e.Message);
                context.Response.StatusCode = 502;
            }
            // The response is closed on both the success and the failure path.
            context.Response.Close();
        }
    }
}

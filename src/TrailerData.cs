using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MediaPortal.GUI.Library;
using MediaPortal.Plugins.Trailers.Providers;

namespace MediaPortal.Plugins.Trailers
{
    /// <summary>
    /// The window's data: the selected provider's pages, loaded in the background while the GUI
    /// keeps running, and cached per provider and key.
    /// </summary>
    public class TrailerData
    {
        private string _providerKey;
        private TrailerProviderBase _provider;
        private readonly Dictionary<string, Task<Index>> _indexCache = new Dictionary<string, Task<Index>>();
        private readonly Dictionary<string, Task<Trailer>> _detailsCache = new Dictionary<string, Task<Trailer>>();
        private bool _loading = false;

        public bool Cancelled { get; private set; }

        public TrailerProviderBase Provider
        {
            get { return _provider; }
        }

        /// <summary>
        /// The provider's key as GetProviders gives it: "1" is the first.
        /// </summary>
        public string SelectProvider
        {
            set
            {
                _providerKey = value;
                _provider = TrailersPlugin.Providers[int.Parse(value) - 1];
            }
        }

        public TrailerCollection Trailers
        {
            get { return _provider.Trailers; }
        }

        public Index GetProviders()
        {
            Index providers = new Index();
            for (int i = 0; i < TrailersPlugin.Providers.Count; i++)
                providers.Add(new IndexItem(TrailersPlugin.Providers[i].ProviderName(), (i + 1).ToString(), true));
            return providers;
        }

        public Index GetIndex(bool cache)
        {
            return load(_indexCache, "/", p => p.GetIndex(), cache);
        }

        public Index GetIndex(string key, bool cache)
        {
            return load(_indexCache, key, p => p.GetIndex(key), cache);
        }

        /// <summary>
        /// A title's details are fetched once a key.
        /// </summary>
        public Trailer GetDetails(string key)
        {
            return load(_detailsCache, key, p => p.GetDetails(key), true);
        }

        /// <summary>
        /// While a load runs, cancels it: the waiting call returns at once.
        /// </summary>
        public bool CancelData()
        {
            if (!_loading)
                return false;

            Cancelled = true;
            return true;
        }

        /// <summary>
        /// Runs the provider's call on a worker while the GUI is processed; null when it fails or
        /// is cancelled. A cancelled call goes on, and the next load of its key waits for it.
        /// </summary>
        private T load<T>(Dictionary<string, Task<T>> cache, string key, Func<TrailerProviderBase, T> fetch, bool useCache) where T : class
        {
            Cancelled = false;
            string cacheKey = _providerKey + "|" + key;
            Task<T> worker;
            if (!useCache || !cache.TryGetValue(cacheKey, out worker))
            {
                // One call at a time a provider, so that a cancelled call still running and a new
                // one don't change its trailers together.
                TrailerProviderBase provider = _provider;
                worker = Task.Run(() =>
                {
                    lock (provider)
                        return fetch(provider);
                });
                cache[cacheKey] = worker;
            }

            _loading = true;
            try
            {
                while (!worker.IsCompleted && !Cancelled)
                    GUIWindowManager.Process();
            }
            finally
            {
                _loading = false;
            }

            if (Cancelled)
                return null;

            if (worker.IsFaulted || worker.Result == null)
            {
                cache.Remove(cacheKey);
                if (worker.IsFaulted)
                    Log.Error("[MyTrailers] Loading {0} failed: {1}", key, worker.Exception.InnerException.Message);
                return null;
            }
            return worker.Result;
        }
    }
}

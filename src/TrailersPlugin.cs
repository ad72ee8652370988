/*
 * Keeps the provider list that TrailerData reads by position. The list starts empty, so Initialize
 * must run before a provider is selected.
 */
using System.Collections.Generic;
using MediaPortal.Plugins.Trailers.Providers;

namespace MediaPortal.Plugins.Trailers
{
    /// <summary>
    /// The plugin's one-time start: it registers the providers it ships.
    /// </summary>
    public static class TrailersPlugin
    {
        private static List<TrailerProviderBase> _providers = new List<TrailerProviderBase>();

        public static List<TrailerProviderBase> Providers
        {
            get { return _providers; }
        }

        public static void Initialize()
        {
            // A new list replaces the old one, and its order gives the keys GetProviders hands
            // out, "1" first.
            _providers = new List<TrailerProviderBase>()
            {
                new Gametrailers()
            };
        }
    }
}

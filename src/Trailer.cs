using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MediaPortal.Plugins.Trailers
{
    public enum VideoQuality
    {
        HD,
        SD,
        FULLHD,
        HD720,
        HD480,
        LARGE,
        MEDIUM,
        SMALL,
        UNKNOWN
    }

    /// <summary>
    /// A title (a movie or a game) with its details and its videos.
    /// </summary>
    public class Trailer
    {
        public enum TrailerType
        {
            Movie,
            Game
        }

        public string Title;
        public TrailerType Type = TrailerType.Movie;
        public string Description;
        public string Studio;
        public string Director;
        // DateTime.MinValue means the release date is unknown.
        public DateTime ReleaseDate = DateTime.MinValue;
        public int Year;
        public string Rating;
        public string Thumb;
        public string Poster;
        public StringList Genres = new StringList();
        public StringList Cast = new StringList();
        public VideoCollection Media = new VideoCollection();
    }

    public class StringList : List<string>
    {
        public override string ToString()
        {
            return string.Join(", ", this);
        }
    }

    /// <summary>
    /// A clip of a title; Size holds its URL for each quality.
    /// </summary>
    public class Video
    {
        public string Label;
        public string Thumb;
        public string Description;
        public DateTime Date;
        public Dictionary<VideoQuality, Uri> Size = new Dictionary<VideoQuality, Uri>();
    }

    /// <summary>
    /// The videos of a title keyed by their label, in the order they were added.
    /// </summary>
    public class VideoCollection : KeyedCollection<string, Video>
    {
        protected override string GetKeyForItem(Video item)
        {
            return item.Label;
        }

        /// <summary>
        /// Returns the video with this label, adding it first when missing.
        /// </summary>
        public Video Set(string label)
        {
            if (!Contains(label))
                Add(new Video() { Label = label });
            return this[label];
        }
    }
}

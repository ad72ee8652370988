/*
 * Sorts list items by title, release date or year while keeping any ".." item ahead of all others,
 * whatever the direction. Items without a Trailer tag count as DateTime.MinValue or year 0, so in
 * ascending order they come first. Descending order negates the result.
 */
using System;
using System.Collections.Generic;
using MediaPortal.GUI.Library;

namespace MediaPortal.Plugins.Trailers
{
    /// <summary>
    /// Orders the list by title, release date or year; the ".." item stays first.
    /// </summary>
    public class GUIListItemTrailerComparer : IComparer<GUIListItem>
    {
        // The sort dialog's rows follow this order.
        public enum SortMethod
        {
            Title,
            ReleaseDate,
            Year
        }

        private SortMethod _method;
        private bool _ascending;

        public GUIListItemTrailerComparer(SortMethod method, bool ascending)
        {
            _method = method;
            _ascending = ascending;
        }

        public int Compare(GUIListItem x, GUIListItem y)
        {
            // This check runs before the direction is applied, so ".." leads in both orders. With
            // x = ".." and y = "Halo", the result is 0 - 1 = -1, so x goes first. Two ".." items
            // give 0.
            if (x.Label == ".." || y.Label == "..")
                return (y.Label == ".." ? 1 : 0) - (x.Label == ".." ? 1 : 0);

            Trailer a = x.AlbumInfoTag as Trailer;
            Trailer b = y.AlbumInfoTag as Trailer;
            int result;
            switch (_method)
            {
                case SortMethod.ReleaseDate:
                    result = (a == null ? DateTime.MinValue : a.ReleaseDate).CompareTo(b == null ? DateTime.MinValue : b.ReleaseDate);
                    break;
                case SortMethod.Year:
                    result = (a == null ? 0 : a.Year).CompareTo(b == null ? 0 : b.Year);
                    break;
                default:
                    // Title, and any other method value, compares the labels using current culture
                    // rules and ignoring case.
                    result = string.Compare(x.Label, y.Label, StringComparison.CurrentCultureIgnoreCase);
                    break;
            }
            return _ascending ? result : -result;
        }
    }
}

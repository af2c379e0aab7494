/*
 * Event data carrying one country's integer ID, which is set once by the constructor and exposed
 * read-only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RalreTra.Controls;
using ObvoTia;

namespace NorvoVio.Helpers
{
    public class CountrySelectedEventArgs : EventArgs
    {
        private int _CountryId;
        public int CountryId { get { return _CountryId; } }
        public CountrySelectedEventArgs(int CountryId)
        {
            _CountryId = CountryId;
        }
    }
}

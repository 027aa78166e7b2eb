// Stand-in for Syncfusion SfAutoComplete for Xamarin.Forms (Syncfusion.SfAutoComplete.XForms).
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfAutoComplete.XForms
{
    /// <summary>
    /// How suggestions are offered; Suggest lists the matching items under the entry.
    /// </summary>
    public enum AutoCompleteMode
    {
        Suggest
    }

    /// <summary>
    /// Raised when the user picks a suggestion.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// An entry with a list under it of the AutoCompleteSource items that start with the typed
    /// text (case-insensitive); choosing one puts it into Text and raises SelectionChanged.
    /// </summary>
    public class SfAutoComplete : ContentView
    {
        readonly Entry entry = new Entry();
        readonly ListView suggestions = new ListView { IsVisible = false };
        IEnumerable<string> autoCompleteSource;

        public SfAutoComplete()
        {
            entry.TextChanged += (sender, e) => UpdateSuggestions();
            suggestions.ItemSelected += (sender, e) =>
            {
                if (e.SelectedItem == null)
                    return;
                entry.Text = (string)e.SelectedItem;
                suggestions.SelectedItem = null;
                suggestions.IsVisible = false;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            };
            Content = new StackLayout { Spacing = 0, Children = { entry, suggestions } };
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public AutoCompleteMode AutoCompleteMode { get; set; }

        public IEnumerable<string> AutoCompleteSource
        {
            get => autoCompleteSource;
            set { autoCompleteSource = value; UpdateSuggestions(); }
        }

        public string Text
        {
            get => entry.Text;
            set => entry.Text = value;
        }

        /// <summary>
        /// The placeholder shown while the entry is empty.
        /// </summary>
        public string Watermark
        {
            get => entry.Placeholder;
            set => entry.Placeholder = value;
        }

        void UpdateSuggestions()
        {
            var text = entry.Text;
            var matches = string.IsNullOrEmpty(text) || autoCompleteSource == null
                ? new List<string>()
                : autoCompleteSource.Where(s => s.StartsWith(text, StringComparison.OrdinalIgnoreCase)).ToList();
            suggestions.ItemsSource = matches;
            suggestions.IsVisible = matches.Count > 0;
        }
    }
}

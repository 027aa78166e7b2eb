namespace TorteZa.Views._Shared
{
    using System;
    using System.Collections.ObjectModel;

    using Xamarin.Forms;

    /// <summary>
    /// The picker whose items are refilled from code; its renderer rebuilds the native list on
    /// SourceChanged.
    /// </summary>
    public class UIPicker : Picker
    {
        /// <summary>
        /// Raised after populateItems has refilled the items.
        /// </summary>
        public event EventHandler SourceChanged;

        /// <summary>
        /// Replaces the picker's items with the given ones. Clearing drops the selection, so the
        /// index the picker had is selected again when the new list is long enough.
        /// </summary>
        public static void populateItems(UIPicker picker, ObservableCollection<string> items)
        {
            var index = picker.SelectedIndex;
            picker.Items.Clear();
            foreach (var item in items)
            {
                picker.Items.Add(item);
            }

            picker.SelectedIndex = index < picker.Items.Count ? index : -1;
            picker.SourceChanged?.Invoke(picker, EventArgs.Empty);
        }
    }
}

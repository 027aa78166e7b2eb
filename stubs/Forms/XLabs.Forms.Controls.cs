// Stand-in for the XLabs.Forms controls (XLabs.Forms.Controls): PopupLayout, BindableRadioGroup, CheckBox.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    /// <summary>
    /// A content view that can lay a popup over its content. While the popup is shown, Content
    /// is a RelativeLayout holding the original content and the popup; DismissPopup puts the
    /// original content back.
    /// </summary>
    public class PopupLayout : ContentView
    {
        View content;
        View popup;

        public bool IsPopupActive => popup != null;

        /// <summary>
        /// Places popupView over the content by the given constraints; a null size constraint
        /// lets the popup take its measured size.
        /// </summary>
        public bool ShowPopup(View popupView, Constraint xConstraint, Constraint yConstraint, Constraint widthConstraint = null, Constraint heightConstraint = null)
        {
            DismissPopup();
            content = Content;
            Content = null;
            var layout = new RelativeLayout();
            if (content != null)
                layout.Children.Add(content, Constraint.Constant(0), Constraint.Constant(0),
                    Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height));
            layout.Children.Add(popupView, xConstraint, yConstraint, widthConstraint, heightConstraint);
            popup = popupView;
            Content = layout;
            return true;
        }

        /// <summary>
        /// Removes the popup; false when none was shown.
        /// </summary>
        public bool DismissPopup()
        {
            if (popup == null)
                return false;
            var layout = (RelativeLayout)Content;
            Content = null;
            layout.Children.Clear();
            popup = null;
            Content = content;
            return true;
        }
    }

    /// <summary>
    /// A vertical group with one tappable radio item (a label) per ItemsSource entry; the checked
    /// item shows a filled marker. CheckedChanged gets the new index whenever SelectedIndex changes,
    /// whether by a tap or by code.
    /// </summary>
    public class BindableRadioGroup : StackLayout
    {
        IEnumerable itemsSource;
        List<object> items = new List<object>();
        int selectedIndex = -1;
        double fontSize = 14;

        public event EventHandler<int> CheckedChanged;

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                itemsSource = value;
                items = value?.Cast<object>().ToList() ?? new List<object>();
                Children.Clear();
                for (var i = 0; i < items.Count; i++)
                {
                    var label = new Label { FontSize = fontSize };
                    var index = i;
                    label.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SelectedIndex = index) });
                    Children.Add(label);
                }
                UpdateItems();
            }
        }

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (selectedIndex == value)
                    return;
                selectedIndex = value;
                UpdateItems();
                CheckedChanged?.Invoke(this, value);
            }
        }

        public double FontSize
        {
            get => fontSize;
            set
            {
                fontSize = value;
                foreach (Label label in Children)
                    label.FontSize = value;
            }
        }

        void UpdateItems()
        {
            for (var i = 0; i < Children.Count; i++)
            {
                var label = (Label)Children[i];
                label.Text = (i == selectedIndex ? "◉ " : "○ ") + items[i];
            }
        }
    }

    /// <summary>
    /// A check box; only its caption is kept.
    /// </summary>
    public class CheckBox : View
    {
        public string DefaultText { get; set; }
        public bool Checked { get; set; }
    }
}

namespace TorteZa.Views._Shared
{
    using System;

    using Xamarin.Forms;

    /// <summary>
    /// A tappable container: a transparent button lies over the content and takes its taps.
    /// </summary>
    public class ContentButton : ContentView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContentButton"/> class.
        /// </summary>
        public ContentButton()
        {
            this.BtnImpl = new Button { BackgroundColor = Color.Transparent, BorderWidth = 0 };
            this.BtnImpl.Clicked += (sender, args) => this.Clicked?.Invoke(this, args);

            // The template shows the content and the button in one grid cell, the button on top,
            // so Content still returns and recolours the caller's own view.
            this.ControlTemplate = new ControlTemplate(() => new Grid { Children = { new ContentPresenter(), this.BtnImpl } });
        }

        /// <summary>
        /// Raised with this container as the sender when the button is clicked.
        /// </summary>
        public event EventHandler Clicked;

        /// <summary>
        /// The button over the content; callers bind its Command or handle its Clicked.
        /// </summary>
        public Button BtnImpl { get; }

        /// <inheritdoc/>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Forms passes the binding context on to the content but not into the template, and
            // the callers bind the button's Command against it.
            SetInheritedBindingContext(this.BtnImpl, this.BindingContext);
        }
    }
}

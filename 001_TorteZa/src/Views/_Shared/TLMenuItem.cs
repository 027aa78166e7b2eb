namespace TorteZa.Views._Shared
{
    using System;
    using System.Collections.Generic;

    using Xamarin.Forms;

    /// <summary>
    /// A row of the side menu: icon, title and, for counted sections, a badge with the count.
    /// A tap runs the menu view model's command with the screen's view model type.
    /// </summary>
    public class TLMenuItem : ContentButton
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TLMenuItem"/> class.
        /// </summary>
        /// <param name="title">The row text.</param>
        /// <param name="iconResource">The embedded resource of the icon.</param>
        /// <param name="viewModelType">The view model of the screen the row opens.</param>
        /// <param name="commandName">The command of the menu view model that the button binds.</param>
        /// <param name="hasCounter">Whether the row shows a count badge.</param>
        /// <param name="screenParameter">Passed with the view model type as the command parameter.</param>
        /// <param name="iconMargin">The icon's margin inside its square, so icons drawn larger look the same size.</param>
        /// <param name="countBinding">The menu view model property with the count.</param>
        /// <param name="countVisibleBinding">The menu view model property telling whether the badge shows.</param>
        public TLMenuItem(string title, string iconResource, Type viewModelType, string commandName, bool hasCounter, object screenParameter, int iconMargin = 0, string countBinding = null, string countVisibleBinding = null)
        {
            var rowHeight = 40 * AppHelper.FontX;
            var grid = new Grid
            {
                BackgroundColor = Color.White,
                HeightRequest = rowHeight,
                ColumnSpacing = 10 * AppHelper.FontX,
                Padding = new Thickness(10 * AppHelper.FontX, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(rowHeight) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
            };
            grid.Children.Add(new Image { Source = ImageSource.FromResource(iconResource), Margin = new Thickness(iconMargin * AppHelper.FontX) }, 0, 0);
            grid.Children.Add(new MyLabel { Text = title, TextColor = Color.Black, FontSize = 14 * AppHelper.FontX, VerticalTextAlignment = TextAlignment.Center }, 1, 0);
            if (hasCounter)
            {
                var lblCount = new MyLabel
                {
                    TextColor = Color.White,
                    BackgroundColor = Constant.GreenColor,
                    FontSize = 12 * AppHelper.FontX,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    MinimumWidthRequest = 24 * AppHelper.FontX,
                };
                lblCount.SetBinding(Label.TextProperty, countBinding);
                lblCount.SetBinding(VisualElement.IsVisibleProperty, countVisibleBinding);
                grid.Children.Add(lblCount, 2, 0);
            }

            this.Content = grid;
            this.HeightRequest = rowHeight;
            this.BtnImpl.SetBinding(Button.CommandProperty, commandName);
            this.BtnImpl.CommandParameter = new KeyValuePair<Type, object>(viewModelType, screenParameter);
        }
    }
}

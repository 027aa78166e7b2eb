/*
 * Holds a bindable list of UserV1 with a loading flag and events like the other list views, and
 * can also show an enlarged photo over the whole screen. On its first call, ShowBigImage creates
 * an Image, then lazily builds a hidden ContentButton that wraps it. It adds that button to the
 * view's grandparent only if the grandparent is an AbsoluteLayout, and sizes it to
 * AppHelper.ScreenSize; if the grandparent is not one, later calls never retry. Each call replaces
 * Constant.ImageSizeStandart in the URI with "690x590xR", leaving a URI without that token
 * unchanged, then shows the button. Clicking the button hides it again.
 */
using System;
using System.Collections.Generic;
using TorteZa.Models;
using TorteZa.Views._Shared;
using Xamarin.Forms;

namespace TorteZa.Views._ListViews
{
    public class PersonGridListView : View
    {
        private readonly static object locker = new object();

        public readonly static BindableProperty ItemsProperty = BindableProperty.Create(
    nameof(Items), typeof(IEnumerable<UserV1>), typeof(PersonGridListView), new List<UserV1>(),
    BindingMode.OneWay);

        public int DisplayHeight;
        public int DisplayWidth;
        public int SquareHeightMiddle;
        public int SquareWidthMiddle;
        /// <summary>
        /// Backing field for CbtnBigImageControl, which stays null until that getter first runs.
        /// </summary>
        private ContentButton _cbtnBigImage;
        private bool IsLoading;
        public bool ShowRange;

        public event EventHandler<EventArgs> HeaderClicked;

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        /// <summary>
        /// Картинка для отображения
        /// </summary>
        public Image BigImageView { get; set; }
        /// <summary>
        /// Кнопка закрытия, с картинкой
        /// </summary>
        public ContentButton CbtnBigImageControl
        {
            get
            {
                if (_cbtnBigImage == null)
                {
                    // Content captures BigImageView as it is at this moment. ShowBigImage sets the
                    // image before it first reads this property; reading the property earlier
                    // would wrap null and keep it, since the button never sees later changes to
                    // BigImageView.
                    _cbtnBigImage = new ContentButton
                    {
                        Content = BigImageView,
                        IsVisible = false,
                    };
                    // The click only hides the button; the image stays, so the next ShowBigImage
                    // call just replaces its source.
                    _cbtnBigImage.BtnImpl.Clicked += (sender, args) => _cbtnBigImage.IsVisible = false;
                }
                return _cbtnBigImage;
            }
        }

        public IEnumerable<UserV1> Items
        {
            get { return (IEnumerable<UserV1>) GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }


        public bool getIsLoading()
        {
            lock (locker)
            {
                return IsLoading;
            }
        }

        public void NotifyHeaderClicked()
        {
            // A HeaderClicked handler must be attached, or this throws NullReferenceException.
            HeaderClicked(this, new EventArgs());
        }

        public void NotifyItemSelected(object item)
        {
            if (ItemSelected != null)
            {
                ItemSelected(this, new SelectedItemChangedEventArgs(item));
            }
        }

        public void setIsLoading(bool state)
        {
            lock (locker)
            {
                IsLoading = state;
            }
        }

        /// <summary>
        /// Метод отображения картинки, адрес которой передан в Uri
        /// </summary>
        /// <param name="uri">Адрес картинки элемента, по которому мы кликнули</param>
        public void ShowBigImage(Uri uri)
        {
            // если не иницилизирован контрол
            if (BigImageView == null)
            {
                // отмечаем, что контрол иницилизирован
                BigImageView = new Image();
                // закрывающая кнопка добавляется в AbsoluteLayout родителя
                (Parent?.Parent as AbsoluteLayout)?.Children.Add(CbtnBigImageControl);

                // прямоугольник, который должна занять закрывающая кнопка
                var rectangle = new Rectangle(0, 0, AppHelper.ScreenSize.Width, AppHelper.ScreenSize.Height);

                // задаем границы контенту
                AbsoluteLayout.SetLayoutBounds(CbtnBigImageControl, rectangle);
            }
            // задаем источник картинки в большом размере
            BigImageView.Source = new UriImageSource
            {
                Uri = new Uri(uri.AbsoluteUri.Replace(Constant.ImageSizeStandart, "690x590xR")),
            };
            // делаем закрывающую кнопку видимой
            CbtnBigImageControl.IsVisible = true;
        }
    }
}

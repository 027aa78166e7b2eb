/*
 * A Xamarin.Forms page shows a recommended user's photo carousel with like and next buttons over
 * it, gift and message buttons below it, and a date form for that user. The constructor builds the
 * controls and binds them to view-model paths and commands. OnBindingContextChanged creates the
 * next button with a gender-dependent image. Once the page has its size, InitControls places every
 * control in RelativeLayoutMainRegion and subscribes to CurrentChanged, so the binding context
 * must be set before it runs. When the current user changes, a busy indicator replaces the
 * carousel and its buttons until the carousel index changes or an "UpdatePhotos" message arrives.
 */
using System;
using Xamarin.Forms;
using TorteZa.ViewModels.UserPagePages;
using PushNotification.Plugin;

namespace TorteZa.Views.UserPages
{
	using global::TorteZa.Interfaces;
	using global::TorteZa.Models;
	using global::TorteZa.Views;
	using global::TorteZa.Views._ListViews;
	using global::TorteZa.Views._Shared;
	using global::TorteZa.Views._UserControls;
	using global::PushNotification.Plugin.Abstractions;

	public class RecomendationScreenPage2 : BaseScreenPage
	{
		public ContentButton btnCancel;
		public ContentButton btnGift;
		public ContentButton btnLike;
		public ContentButton btnMessage;
		public Image imgGift;
		public Image imgButton2;
		public Image imgCancelM;
		public Image imgCancelW;
		public Image imgLike;

		public Image imgPhotoNumber;
		public ActivityIndicator IsBusyIndicator;
		public MyLabel lblGift;
		public MyLabel lblMessage;
		public Label lblPhotoCount;

		public PhotosListView ListPhotos;
		/// <summary>
		/// Stays null until InitControls runs, which is why ViewModel_CurrentChanged checks it
		/// before use.
		/// </summary>
		DateFormTabbed dateForm;

		public RecomendationScreenPage2()
		{
			imgGift = new Image
			{
				Source = ImageSource.FromResource("TorteZa.Images.icons.button.png")
			};

			imgButton2 = new Image
			{
				Source = ImageSource.FromResource("TorteZa.Images.icons.button.png")
			};

			imgCancelM = new Image
			{
				Source = ImageSource.FromResource("TorteZa.Images.icons.likeM.png")
			};

			imgCancelW = new Image
			{
				Source = ImageSource.FromResource("TorteZa.Images.icons.likeW.png")
			};

			imgLike = new Image
			{
				Source = ImageSource.FromResource("TorteZa.Images.icons.like.png")
			};

			imgPhotoNumber = new Image
			{
				Source = ImageSource.FromResource("TorteZa.Images.FotoVMenu.png")
			};

			IsBusyIndicator = new ActivityIndicator() { IsVisible = false, IsRunning = false };

			lblGift = new MyLabel
			{
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = Color.White,
				Text = "Подарить подарок"
			};
			lblMessage = new MyLabel
			{
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = Color.White,
				Text = "Написать сообщение"
			};

			lblPhotoCount = new Label
			{
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				TextColor = Color.Black
			};

			IsPageTitleNameAndCity = true;
			// The sizes are set in InitControls, once the page has its size; the constraints there
			// place it.
			ListPhotos =
				new PhotosListView
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					IsFit = true,
				};
			// Both paths resolve against the page's BindingContext. PhotoNumber is also written
			// back from the carousel in _listPhotos_IndexChanged.
			ListPhotos.SetBinding(PhotosListView.ItemsProperty, "Photos");
			ListPhotos.SetBinding(PhotosListView.CurrentPhotoIndexTextProperty, "PhotoNumber");

			ListPhotos.IndexChanged += _listPhotos_IndexChanged;

			// Casts BindingContext on each selection, so a context that does not implement
			// IPhotosCarouselContainer throws InvalidCastException here.
			ListPhotos.ItemSelected2 +=
				(sender, e) => { ((IPhotosCarouselContainer)BindingContext).RunPhotos(); };
			// The page itself is the subscriber, and a message from any
			// RecomendationScreenViewModel instance ends the busy state. Exceptions raised while
			// scheduling that are caught and ignored here.
			MessagingCenter.Subscribe<RecomendationScreenViewModel>(this, "UpdatePhotos",
				(RecomendationScreenViewModel sender) =>
			{
				try
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						ToggleIndicator(false);
					});
				}
				catch (Exception) { }
			});
			lblPhotoCount.SetBinding(Label.TextProperty, "PhotoNumber");
			btnLike = new ContentButton { Content = imgLike };

			btnGift = new ContentButton { Content = imgGift };


			btnMessage = new ContentButton { Content = imgButton2 };
			btnGift.BtnImpl.SetBinding(Button.CommandProperty, "GiftCommand");

			btnMessage.BtnImpl.SetBinding(Button.CommandProperty, "ChatCommand");

			btnLike.BtnImpl.SetBinding(Button.CommandProperty, "ActionLikeCommand");
		}

		protected override void InitControls()
		{
			// Two buttons share one row with three margins. For example, Width 360 and LeftMargin
			// 10 give (360-30)/2 = 165, so gift spans 10–175 and message spans 185–350.
			int buttonWidth = (int)((Width - LeftMargin * 3) / 2);

			// Requires a BindingContext that implements IDateFormContainer; otherwise the cast
			// throws.
			dateForm = new DateFormTabbed(((IDateFormContainer)BindingContext).User, RowHeight);
			ListPhotos.SquareWidthMiddle = (int)Width;
			ListPhotos.SquareHeightMiddle = (int)Height;
			ListPhotos.DisplayWidth = (int)Width;
			ListPhotos.DisplayHeight = (int)Height;
			// The carousel is a Width×Width square just below the settings control. The busy
			// indicator gets the identical rectangle so it takes the carousel's place while the
			// carousel is hidden.
			RelativeLayoutMainRegion.Children.Add(ListPhotos,
				Constraint.Constant(0),
				Constraint.RelativeToView(CbtnSettingsControl,
						  (p, x) => x.Y + x.Height),
				Constraint.Constant(Width),
				Constraint.Constant(Width)
				);

			RelativeLayoutMainRegion.Children.Add(IsBusyIndicator,

				Constraint.Constant(0),
				Constraint.RelativeToView(CbtnSettingsControl,
						  (p, x) => x.Y + x.Height),
				Constraint.Constant(Width),
				Constraint.Constant(Width)
			);
			var borderBackground = new ContentView()
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				BackgroundColor = Color.FromRgba(255, 255, 255, 0.8),
				Padding = 3,
				Content = new StackLayout()
				{
					Orientation = StackOrientation.Horizontal,
					Spacing = 3 * AppHelper.FontX,
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					Children = {
						lblPhotoCount,
						imgPhotoNumber
					}
				}
			};
			imgPhotoNumber.HeightRequest = SquareSizeUp / 4;

			// The photo-count badge starts 1.5×SquareSizeUp from the right edge and 10 below the
			// carousel top; with Width 360 and SquareSizeUp 60 it starts at x 270.
			RelativeLayoutMainRegion.Children.Add(borderBackground,
			   Constraint.Constant(Width - 3 * 0.5 * SquareSizeUp),
			   Constraint.RelativeToView(ListPhotos,
							(p, x) => x.Y + 10));

			// Like and next sit symmetrically around the centre at three quarters of the carousel
			// height. With Width 360 and SquareSizeUp2 40, like spans 120–160 and next spans
			// 200–240, leaving a 40-wide gap centred on 180.
			RelativeLayoutMainRegion.Children.Add(btnLike,
			   Constraint.Constant(Width / 2 - (SquareSizeUp2 * 3 / 2)),
			   Constraint.RelativeToView(ListPhotos,
							(p, x) => x.Y + x.Height * 3 / 4 - 5),
							Constraint.Constant(SquareSizeUp2),
							Constraint.Constant(SquareSizeUp2));
			// btnCancel exists only after OnBindingContextChanged, which is another reason the
			// binding context must be set first.
			RelativeLayoutMainRegion.Children.Add(btnCancel,
			   Constraint.Constant(Width / 2 + SquareSizeUp2 / 2),
			   Constraint.RelativeToView(ListPhotos,
							(p, x) => x.Y + x.Height * 3 / 4 - 5),
							Constraint.Constant(SquareSizeUp2),
							Constraint.Constant(SquareSizeUp2));

			RelativeLayoutMainRegion.Children.Add(btnGift,
				Constraint.Constant(LeftMargin),
				Constraint.RelativeToView(ListPhotos,
							(p, x) => x.Y + x.Height + TopMarginSmall),
							Constraint.Constant(buttonWidth),
							Constraint.Constant(SquareSizeUp)
				);

			RelativeLayoutMainRegion.Children.Add(btnMessage,
				Constraint.Constant(2 * LeftMargin + buttonWidth),
				Constraint.RelativeToView(ListPhotos,
							(p, x) => x.Y + x.Height + TopMarginSmall),
							Constraint.Constant(buttonWidth),
							Constraint.Constant(SquareSizeUp));
			// Only the width is constrained; the form sizes its own height, which is read back
			// below through GetHeight.
			RelativeLayoutMainRegion.Children.Add(dateForm,
				Constraint.Constant(0),
				Constraint.RelativeToView(btnGift,
							(p, x) => x.Y + x.Height + TopMarginSmall),
				Constraint.Constant(Width)
);

			// Each label copies its button's bounds exactly. Being added after the buttons, each
			// label is drawn over its button's image.
			RelativeLayoutMainRegion.Children.Add(lblGift,
				Constraint.RelativeToView(btnGift,
							(p, x) => x.X),
				Constraint.RelativeToView(btnGift,
							(p, x) => x.Y),
				Constraint.RelativeToView(btnGift,
							(p, x) => x.Width),
				Constraint.RelativeToView(btnGift,
							(p, x) => x.Height))
				;

			RelativeLayoutMainRegion.Children.Add(lblMessage,
				Constraint.RelativeToView(btnMessage,
							(p, x) => x.X),
				Constraint.RelativeToView(btnMessage,
							(p, x) => x.Y),
				Constraint.RelativeToView(btnMessage,
							(p, x) => x.Width),
				Constraint.RelativeToView(btnMessage,
							(p, x) => x.Height))
				;

			// Reserves the square carousel (Width), the date form's height and 100 more units for
			// the button row and margins.
			RelativeLayoutMainRegion.HeightRequest = 100 + Width + dateForm.GetHeight();
			// The CurrentChanged subscription casts BindingContext to
			// RecomendationScreenViewModel, so this page only works with that view model.
			base.InitControls();
			((RecomendationScreenViewModel)BindingContext).CurrentChanged += ViewModel_CurrentChanged;
		}
		protected override void OnBindingContextChanged()
		{
			// Runs on every binding-context change and builds a fresh button each time; Gender
			// true selects imgCancelM, false selects imgCancelW.
			btnCancel = new ContentButton { Content = ((RecomendationScreenViewModel)BindingContext).User.Gender ? imgCancelM : imgCancelW };

			btnCancel.BtnImpl.SetBinding(Button.CommandProperty, "ActionNextCommand");

			base.OnBindingContextChanged();
		}
		/// <summary>
		/// Passing true hides the carousel, like and next buttons and shows a spinning indicator;
		/// false reverses all five settings. The work is posted to the main thread, so any thread
		/// may call this.
		/// </summary>
		void ToggleIndicator(bool isShow)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				if (isShow)
				{
					ListPhotos.IsVisible = false;
					btnLike.IsVisible = false;
					btnCancel.IsVisible = false;
					IsBusyIndicator.IsRunning = true;
					IsBusyIndicator.IsVisible = true;
				}
				else
				{
					ListPhotos.IsVisible = true;
					btnLike.IsVisible = true;
					btnCancel.IsVisible = true;
					IsBusyIndicator.IsRunning = false;
					IsBusyIndicator.IsVisible = false;
				}
			});
		}
		/// <summary>
		/// Only hides the buttons and never shows them; toggling is left to the long click.
		/// </summary>
		void _listPhotos_Clicked(object sender, EventArgs e)
		{
			if (((IPhotosCarouselContainer)BindingContext).IsShowButtons)
			{
				((IPhotosCarouselContainer)BindingContext).IsShowButtons = false;
			}
		}

		/// <summary>
		/// Copying the index text into the view model also updates lblPhotoCount through its
		/// PhotoNumber binding. A completed index change ends the busy state.
		/// </summary>
		void _listPhotos_IndexChanged(object sender, EventArgs e)
		{
			((IPhotosCarouselContainer)BindingContext).PhotoNumber = ((PhotosListView)sender).CurrentPhotoIndexText;
			ToggleIndicator(false);
		}

		void _listPhotos_LongClicked(object sender, EventArgs e)
		{
			#region Like/Gift/Message

			{
				// Flips IsShowButtons, so repeated long clicks alternate between showing and
				// hiding.
				bool isShowButtons = !(((IPhotosCarouselContainer)BindingContext).IsShowButtons);
				((IPhotosCarouselContainer)BindingContext).IsShowButtons = isShowButtons;
			}
			#endregion
		}

		/// <summary>
		/// Ignored until InitControls has created the form. After that, the busy state stays on
		/// until the carousel reports a new index or "UpdatePhotos" arrives.
		/// </summary>
		void ViewModel_CurrentChanged(object sender, EventArgs e)
		{
			if (dateForm == null)
				return;

			ToggleIndicator(true);

			// The event sender is the newly current user and must be a UserV1. The date form and
			// the next button's gender image are both switched to it.
			var user = ((UserV1)sender);
			dateForm.User = user;
			btnCancel.Content = user.Gender ? imgCancelM : imgCancelW;
		}
	}
}

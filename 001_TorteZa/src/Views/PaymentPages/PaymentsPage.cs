/*
 * Shows a payment page whose controls are created lazily and placed in an absolute layout on the
 * first size change with a non-zero smaller side. Every later size change repositions them, using
 * a grid unit derived from the smaller screen side. The title and description labels bind to
 * PageTitle and PageDescription, and the settings button and both pay buttons bind to commands on
 * the BindingContext. The back button minimizes the app on a quick second press; otherwise it
 * navigates back through MenuViewModel2 when it can, and minimizes when it can't.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorteZa.Interfaces;
using TorteZa.Interfaces.Services;
using TorteZa.ViewModels.CommonPages;
using TorteZa.ViewModels.PaymentPages;
using TorteZa.Views._Shared;
using Xamarin.Forms;
using TorteZa.DAL;

namespace TorteZa.Views.PaymentPages
{
	public class PaymentsPage : ContentPage
	{
		/// <summary>
		/// Static, so the double-press window is shared across every instance of this page.
		/// </summary>
		private static DateTime LastNavigatedBack = DateTime.MinValue;
		private Button _btnPayByLoves;
		private Button _btnPayByModerationPoints;
		private ContentButton _cbtnSettings;
		private int _countOfBackPressToIgnore;
		private Image _imgNavigation;
		private Frame _lblpayments;
		private Frame _lblpaymentsDescription;

		private List<View> _pageControls;

		private Boolean IsFirstInit = true;

		public PaymentsPage()
		{
			BackgroundColor = Color.FromRgb(239, 235, 216);
			SizeChanged += (sender, args) => HandleSizeChanged();

		}

		public Button BtnPayByLoves
		{
			get
			{
				if (_btnPayByLoves == null)
				{
					_btnPayByLoves = new Button
					{
						Text = "Оплата лавами"
					};

					_btnPayByLoves.SetBinding(Button.CommandProperty, "PayByLoveCommand");
				}
				return _btnPayByLoves;
			}
		}

		public Button BtnPayByModerationPoints
		{
			get
			{
				if (_btnPayByModerationPoints == null)
				{
					_btnPayByModerationPoints = new Button
					{
						Text = "Оплата баллами"
					};

					_btnPayByModerationPoints.SetBinding(Button.CommandProperty, "PayByMPCommand");
				}
				return _btnPayByModerationPoints;
			}
		}

		public ContentButton CbtnSettingsControl
		{
			get
			{
				if (_cbtnSettings == null)
				{
					_cbtnSettings = new ContentButton
					{
						Content = new Image
						{
							Source = ImageSource.FromResource("TorteZa.Images.Nastroiki.png"),
							Aspect = Aspect.AspectFit,
						}
					};

					_cbtnSettings.BtnImpl.SetBinding(Button.CommandProperty, "MenuCommand");
				}
				return _cbtnSettings;
			}
		}

		public Image ImgNavigationControl
		{
			get
			{
				if (_imgNavigation == null)
				{
					var source = ImageSource.FromResource("TorteZa.Images.NavLine.png");

					_imgNavigation = new Image
					{ Source = source, Aspect = Aspect.Fill };
				}

				return _imgNavigation;
			}
		}

		public Frame LblPaymentsControl
		{
			get
			{
				if (_lblpayments == null)
				{
					var label = new MyLabel
					{
						HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center,
					
					
					FontAssetName = "8423.otf",
					};

					label.SetBinding(Label.TextProperty, "PageTitle");

					_lblpayments = new Frame
                    {
                        Padding=new Thickness(0,0,2,0),
						Content = label
					};
				}
				return _lblpayments;
			}
		}

		

		public Frame LblPaymentsDescriptionControl
		{
			get
			{
				if (_lblpaymentsDescription == null)
				{
					var label = new MyLabel
					{
						HorizontalTextAlignment = TextAlignment.Start,
						VerticalTextAlignment = TextAlignment.Start,
						TextColor = Color.FromRgb(3, 3, 3),
						
						FontAssetName ="8423.otf",

						
					};
					label.SetBinding(Label.TextProperty, "PageDescription");
					_lblpaymentsDescription = new Frame
                    {
                        Padding=new Thickness(0,0,2,0),
						Content = label
					};
				}
				return _lblpaymentsDescription;
			}
		}

		/// <summary>
		/// InitControls adds the children to the layout in this order. Each getter returns a cached
		/// instance, so the list and the bounds set in HandleSizeChanged refer to the same views.
		/// </summary>
		public List<View> PageControls
		{
			get
			{
				if (_pageControls == null)
				{
					_pageControls = new List<View>
					{
						ImgNavigationControl,
						CbtnSettingsControl,
						LblPaymentsControl,
						LblPaymentsDescriptionControl,
						
						BtnPayByLoves,
						
						BtnPayByModerationPoints

					};
				}
				return _pageControls;
			}
		}

		/// <summary>
		/// Always returns true, so the platform's default back handling never runs. A second press
		/// within 300 ms of the previous one minimizes the app instead of navigating.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			#region ANDROID
			if (((DateTime.Now - LastNavigatedBack).TotalMilliseconds < 300))
			{
				DependencyService.Get<IMinimizeService>().Minimize();
				return true;
			}
			LastNavigatedBack = DateTime.Now;
			#endregion
			if (MenuViewModel2.canNavigateBack())
			{
				MenuViewModel2.navigateBack();
				return true;
			}
			else
			{
				DependencyService.Get<IMinimizeService>().Minimize();
				return true;
			}
		}

		private void HandleSizeChanged()
		{
			// Grid unit example: a 360 by 640 page gives MinSize 360, and 360/8/4 = 11.25
			// truncates to a SquareSizeInt of 11 and a SquareSizeUp of 44.
			var MinSize = Math.Min(Width, Height);
			// A zero side means there is no usable size yet, so layout waits for the next change.
			if (MinSize == 0)
				return;
			int SquareSizeInt = (int)((MinSize) / (8) / 4);
			int SquareSizeUp = 4 * SquareSizeInt;
			// Controls are added only once; later calls just move them.
			if (IsFirstInit)
			{
				InitControls();
				IsFirstInit = false;
			}
			BackgroundColor = Color.FromRgb(239, 235, 216);
			var rect = new Rectangle(0, 0, Width, SquareSizeUp);
			AbsoluteLayout.SetLayoutBounds(ImgNavigationControl, rect);
			rect = new Rectangle(SquareSizeInt, SquareSizeInt, 2 * SquareSizeInt, 2 * SquareSizeInt);
			AbsoluteLayout.SetLayoutBounds(CbtnSettingsControl, rect);
			rect = new Rectangle(SquareSizeUp, SquareSizeInt, SquareSizeUp*7, 2 * SquareSizeInt);
			AbsoluteLayout.SetLayoutBounds(LblPaymentsControl, rect);
			rect = new Rectangle(SquareSizeInt, SquareSizeUp+ SquareSizeInt, Width-2*SquareSizeUp, Height -2*SquareSizeUp-2*SquareSizeInt);
			AbsoluteLayout.SetLayoutBounds(LblPaymentsDescriptionControl, rect);

			// The two pay buttons split the width with about one unit between them. For the 360 by
			// 640 example, both sit at y 640-44-11 = 585. Each is 180-16 = 164 wide, because
			// integer 3*11/2 gives 16, and the second starts at 180 + 11/2 = 185.
			rect = new Rectangle(SquareSizeInt, Height - SquareSizeUp - SquareSizeInt, Width / 2 - 3 * SquareSizeInt / 2, SquareSizeUp);
			AbsoluteLayout.SetLayoutBounds(BtnPayByLoves, rect);
			rect = new Rectangle(Width / 2 + SquareSizeInt / 2, Height - SquareSizeUp - SquareSizeInt, Width / 2 - 3 * SquareSizeInt / 2, SquareSizeUp);
			AbsoluteLayout.SetLayoutBounds(BtnPayByModerationPoints, rect);
		}



		/// <summary>
		/// Replaces Content with a new absolute layout holding every page control. Running it twice
		/// would add the same cached views again, which is what IsFirstInit prevents.
		/// </summary>
		private void InitControls()
		{
			var layout = new AbsoluteLayout();
			foreach (var control in PageControls)
				layout.Children.Add(control);
			Content = layout;
		}
	}
}

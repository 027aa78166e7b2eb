/*
 * Builds a payment screen whose content depends on the item's price and the current user's two
 * balances. InitControls looks up the cost from the view model's Code and derives the
 * moderation-point cost from it. When the cost is positive, it stacks a price label, a prompt, a
 * pay-method radio group and a pay button in the main relative layout, each placed directly below
 * the one before. When either balance falls short, or the cost is zero, a top-up section follows
 * with a method group, a package group and a top-up button. The radio group handlers write the
 * chosen indices into the PaymentScreenViewModel, and the buttons bind to that view model's
 * commands.
 */
using System;
using TorteZa.Interfaces;
using Xamarin.Forms;
using TorteZa.ViewModels.PaymentPages;
using TorteZa.DAL;
using TorteZa.Views._Shared;

namespace TorteZa.Views.PaymentPages
{
	public class PaymentScreenPage2 : BaseScreenPage
	{
		private ContentButton _cbtnAddMoney;
		private ContentButton _cbtnSendGift;
		private MyLabel _labelMessage;
		private MyLabel _labelPrice;
		/// <summary>
		/// The item cost and the user's balance in cash units; costMP and availMP hold the same two
		/// values in moderation points.
		/// </summary>
		private int availCash;
		private int availMP;
		private int costCash;
		private int costMP;
		/// <summary>
		/// The pay-method group is created only when the cost is positive. brg2 holds the package
		/// group, which is created only in the top-up branch and is read by brg1CheckedChange.
		/// </summary>
		private XLabs.Forms.Controls.BindableRadioGroup RadioSelectPayMethod;
		private XLabs.Forms.Controls.BindableRadioGroup brg2;
		public PaymentScreenPage2()
		{
			BackgroundColor = Color.White;
			
			PageTitle = "Оплата";
		}

		/// <summary>
		/// Built once on first access and then cached, so each layout call adds the same instance.
		/// The inner grid stretches the button image under a centred caption, and the command binds
		/// to BuyCommand on the page's BindingContext.
		/// </summary>
		public ContentButton CbtnAddMoneyControl
		{
			get
			{
				if (_cbtnAddMoney == null)
				{
                    var gld = new Grid { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                    gld.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    gld.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    gld.Children.Add(new Image { Source = ImageSource.FromResource("TorteZa.Images.icons.button.png"), Aspect = Aspect.Fill });
                    gld.Children.Add(new MyLabel
                    {
                        FontAssetName = "8422.otf",
                        Text = "Пополнить счет",
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.FromRgb(251, 251, 252)
                    });

					_cbtnAddMoney = new ContentButton
					{
						Content = new ContentView {Content=gld }
					};

					_cbtnAddMoney.BtnImpl.SetBinding(Button.CommandProperty, "BuyCommand");
				}
				return _cbtnAddMoney;
			}
		}

		/// <summary>
		/// Built the same way as the top-up button but bound to PaymentCommand. InitControls adds
		/// it in both branches, and the top-up section positions itself below it.
		/// </summary>
		public ContentButton CbtnSendGiftControl
		{
			get
			{
				if (_cbtnSendGift == null)
				{
                    var gld = new Grid { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                    gld.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    gld.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    gld.Children.Add(new Image { Source = ImageSource.FromResource("TorteZa.Images.icons.button.png"), Aspect = Aspect.Fill });
                    gld.Children.Add(new MyLabel
                    {
                        FontAssetName = "8422.otf",
                        Text = "Оплатить",
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.FromRgb(251, 251, 252)
                    });

					_cbtnSendGift = new ContentButton
					{
                        Content = new ContentView {Content=gld }
					};

					_cbtnSendGift.BtnImpl.SetBinding(Button.CommandProperty, "PaymentCommand");
				}
				return _cbtnSendGift;
			}
		}

		

		public MyLabel LabelMessageControl
		{
			get
			{
				if (_labelMessage == null)
				{
					_labelMessage = new MyLabel
					{
						HorizontalTextAlignment = TextAlignment.Start,
					    VerticalTextAlignment = TextAlignment.Center,
						FontAssetName = "8423.otf",
						
						Text ="Выберите способ оплаты",
						TextColor = Color.FromRgb(131, 132, 134),
				
						VerticalOptions = LayoutOptions.StartAndExpand
					
					};
				}
				return _labelMessage;
			}
		}

		/// <summary>
		/// The text comes from the view model's PageDescription binding. This label heads the pay
		/// section, and its measured height sets where the prompt below it starts.
		/// </summary>
		public MyLabel LabelPriceControl
		{
			get
			{
				if (_labelPrice == null)
				{
					_labelPrice = new MyLabel
					{
						HorizontalTextAlignment = TextAlignment.Center,
						VerticalTextAlignment = TextAlignment.Center,
						FontAssetName = "8422.otf",
						TextColor = Color.Black
					};
					_labelPrice.SetBinding(Label.TextProperty, "PageDescription");
				}
				return _labelPrice;
			}
		}


		

		protected override void InitControls()
		{
			var relLayout = RelativeLayoutMainRegion;
			// BindingContext must be a PaymentScreenViewModel here. A null Code gives a cost of 0,
			// which skips the pay section and forces the top-up section.
			costCash = ((PaymentScreenViewModel)BindingContext).Code == null?0: PaymentScreenViewModel.PaymentCostDictionary[((PaymentScreenViewModel)BindingContext).Code];
			// The moderation-point cost is fixed at 50 per cash unit, e.g. a costCash of 3 gives a
			// costMP of 150.
			costMP = (int)costCash * 50;
			availCash = (int)UserDAL.CurrentUser["Cash"];
			availMP = (int)UserDAL.CurrentUser["MP"];
			int payElemCount = 0;
			if (costCash > 0)
			{
				RadioSelectPayMethod = new XLabs.Forms.Controls.BindableRadioGroup();
				// Option 0 pays in cash and option 1 in moderation points. Each label shows the
				// cost against the balance and appends a shortfall note when the cost is larger,
				// e.g. a cost of 3 with only 1 available.
				RadioSelectPayMethod.ItemsSource = new[]
				{ 
					"Лавами ("+costCash+" из "+availCash+(costCash<=availCash?"":" недостаточно!")+")", 
					"Баллами модерации ("+ costMP+" из "+ availMP + (costMP <= availMP ? "" : " недостаточно!")+")",
				};
				// The handler is attached before the reset, so the selection shown reaches
				// IsPayByLove.
				RadioSelectPayMethod.CheckedChanged += brgCheckedChange;
				RadioSelectPayMethod.SelectedIndex = 1; RadioSelectPayMethod.SelectedIndex = 0; //reset selected index to 0

				

				var gld = new ContentView { BackgroundColor = Color.FromRgba(239, 235, 216, 50), Content = new StackLayout { Padding = new Thickness(0), 
					Children = { RadioSelectPayMethod, }
					}, VerticalOptions = LayoutOptions.StartAndExpand};
				// A null height lets the label take its measured height. Each following view takes
				// its Y from the previous view's Y plus its Height, so the whole chain reflows
				// when any height changes.
				relLayout.Children.Add(LabelPriceControl, Constraint.Constant(0), Constraint.Constant(SquareSizeUp), Constraint.Constant(Width),
				null);
				relLayout.Children.Add(LabelMessageControl, Constraint.Constant(LeftMargin), Constraint.RelativeToView(LabelPriceControl, (p, x) => {
					return x.Y + x.Height; //Important part for relative layout
				}), Constraint.Constant(Width - 20), null);
				relLayout.Children.Add(gld, Constraint.Constant(LeftMargin), Constraint.RelativeToView(LabelMessageControl, (p, x) => {
					return x.Y + x.Height; //Important part for relative layout
				}), Constraint.Constant(Width - 20), Constraint.Constant(2 * SquareSizeUp));
				relLayout.Children.Add(CbtnSendGiftControl, Constraint.Constant(LeftMargin), Constraint.RelativeToView(gld, (p, x) => {
						return x.Y + x.Height + TopMargin; //Important part for relative layout
					}), Constraint.Constant(Width - 20), Constraint.Constant(SquareSizeUp));
				payElemCount = 8;
			}
			else
			{
				// With nothing to pay, the pay button is still added, at zero width and height,
				// because the top-up header below is anchored to its bottom edge.
				relLayout.Children.Add(CbtnSendGiftControl, Constraint.Constant(LeftMargin), Constraint.Constant(SquareSizeUp), Constraint.Constant(0), Constraint.Constant(0));
			}
			// The top-up section shows if either method is unaffordable, not only when both are.
			// E.g. a cost of 2 with 5 cash and 50 points gives a costMP of 100, so the section
			// shows even though cash covers the price.
			if ((costCash > availCash) || (costMP > availMP)||(costCash==0))
			{
				
				var m2 = new ContentView { Content = new MyLabel
					{
						HorizontalTextAlignment = TextAlignment.Start,
						VerticalTextAlignment = TextAlignment.Center,
						FontAssetName = "8423.otf",
					
						Text = "Выберите способ пополнения",
						TextColor = Color.FromRgb(131, 132, 134),
						
					},VerticalOptions = LayoutOptions.StartAndExpand};

				XLabs.Forms.Controls.BindableRadioGroup gr;
				var brg1 = new XLabs.Forms.Controls.BindableRadioGroup();
				brg1.ItemsSource = new[]
				{
					"Кредитная карта",
					"Google Кошелёк",
				};

				gr = brg1;
				// The handler is attached only after this reset because brg1CheckedChange writes
				// to brg2, which is created further down. As a result, the starting method index
				// is not passed to IndexBuyMethod through this group.
				gr.SelectedIndex = 1; gr.SelectedIndex = 0; //reset selected index to 0
				
				gr.CheckedChanged += brg1CheckedChange;

				var gld = new ContentView
				{
					BackgroundColor = Color.FromRgba(239, 235, 216, 50),
					Content = new StackLayout
					{
						Padding = new Thickness(0),
						Children =
						{
							gr,
						}
					},
					VerticalOptions = LayoutOptions.StartAndExpand
				};
				var m4 = new ContentView
				{
					Content = new MyLabel
					{
						HorizontalTextAlignment = TextAlignment.Start,
						VerticalTextAlignment = TextAlignment.Center,
						FontAssetName = "8423.otf",
						
						Text = "Выберите пакет услуг",
						TextColor = Color.FromRgb(131, 132, 134),
						
					},
					VerticalOptions = LayoutOptions.StartAndExpand
				};
				brg2 = new XLabs.Forms.Controls.BindableRadioGroup();
				brg2.ItemsSource = new[]
				{
					"5 лав (50 руб.)", "20 лав (200 руб.)", "50 лав + бонус 5 лав (500 руб.)", "100 лав + бонус 15 лав (1000 руб.)",
				};
				brg2.SelectedIndex = 0;
				brg2.CheckedChanged += brg2CheckedChange;
                // This reset runs after the handler is attached, so IndexBuyPackage starts at 0,
                // matching the selection shown.
                brg2.SelectedIndex = 1; brg2.SelectedIndex = 0; //reset selected index to 0
			   var gldd = new ContentView
				{
					BackgroundColor = Color.FromRgba(239, 235, 216, 50),
					Content = new StackLayout
					{
						VerticalOptions = LayoutOptions.StartAndExpand,
						Padding = new Thickness(0),
						Children =
						{
							brg2,
						}
					},
					VerticalOptions = LayoutOptions.StartAndExpand
				};

				// The top-up section hangs below the pay button. Its widths leave LeftMargin free
				// on both sides, unlike the pay section's fixed inset of 20.
				relLayout.Children.Add(m2, Constraint.Constant(LeftMargin), Constraint.RelativeToView(CbtnSendGiftControl, (p, x) => {
					return x.Y + x.Height + TopMargin; //Important part for relative layout
				}), Constraint.Constant(Width - 2*LeftMargin), Constraint.Constant(SquareSizeUp));
				relLayout.Children.Add(gld, Constraint.Constant(LeftMargin), Constraint.RelativeToView(m2, (p, x) => {
					return x.Y + x.Height; //Important part for relative layout
				}), Constraint.Constant(Width - 2*LeftMargin), Constraint.Constant(2 * SquareSizeUp));
				relLayout.Children.Add(m4, Constraint.Constant(LeftMargin), Constraint.RelativeToView(gld, (p, x) => {
					return x.Y + x.Height+TopMargin; //Important part for relative layout
				}), Constraint.Constant(Width - 2 * LeftMargin), Constraint.Constant(SquareSizeUp));
				relLayout.Children.Add(gldd, Constraint.Constant(LeftMargin), Constraint.RelativeToView(m4, (p, x) => {
					return x.Y + x.Height; //Important part for relative layout
				}), Constraint.Constant(Width - 2 * LeftMargin), Constraint.Constant(4 * SquareSizeUp));

				relLayout.Children.Add(CbtnAddMoneyControl, Constraint.Constant(LeftMargin), Constraint.RelativeToView(gldd, (p, x) => {
					return x.Y + x.Height + TopMargin; //Important part for relative layout
				}), Constraint.Constant(Width - 2 * LeftMargin), Constraint.Constant(SquareSizeUp));
				// The height is set only in this branch. E.g. a SquareSizeUp of 40 gives 800 with
				// the pay section present (12 + 8 units) and 480 without it.
				relLayout.HeightRequest=SquareSizeUp * (12 + payElemCount);
				
			}
			base.InitControls();
		}

		/// <summary>
		/// Method index 0 shows the lower package prices, and any other index shows the higher
		/// ones. The list is replaced and then reselected so that IndexBuyPackage is reported again
		/// as 0 for the new list.
		/// </summary>
		private void brg1CheckedChange(Object sender, Int32 e)
		{
			((PaymentScreenViewModel)BindingContext).IndexBuyMethod = e;
			if (e == 0)
			{
				brg2.ItemsSource = new[] {
					"5 лав (50 руб.)", "20 лав (200 руб.)", "50 лав + бонус 5 лав (500 руб.)", "100 лав + бонус 15 лав (1000 руб.)",
				};
			}
			else
			{
				brg2.ItemsSource = new[] {
					"5 лав (75 руб.)", "20 лав (300 руб.)", "50 лав + бонус 5 лав (750 руб.)", "100 лав + бонус 15 лав (1500 руб.)",
				};
			}
			brg2.SelectedIndex = 1; brg2.SelectedIndex = 0; //reset selected index to 0
		}
		
		/// <summary>
		/// Stores the package index as it comes; it refers to positions in whichever brg2 list is
		/// currently shown.
		/// </summary>
		private void brg2CheckedChange(Object sender, Int32 e)
		{
			((PaymentScreenViewModel)BindingContext).IndexBuyPackage = e;
			
		}
		
		/// <summary>
		/// Index 0 (the cash option) sets IsPayByLove to true; index 1 sets it to false.
		/// </summary>
		private void brgCheckedChange(Object sender, Int32 e)
		{
		
				((PaymentScreenViewModel)BindingContext).IsPayByLove = e == 0;
			
			
			
		}

		
	}

}

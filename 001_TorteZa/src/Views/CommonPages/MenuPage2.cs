/*
 * Builds a side menu page with a header (avatar, name with age, account status, balance and a
 * top-up button) above a scrolling column of menu rows. Each row is two white one-unit separators
 * followed by a menu item or a section label. Controls bind by property name to the page's binding
 * context, and tapping the avatar, exit or top-up buttons runs the bound commands. The header and
 * menu items are built lazily by getters and cached in fields. The constructor subscribes to
 * "MenuHighlightChange" messages, maps each screen name to a row of rls, and lets highlight
 * repaint the rows.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using TorteZa.Models;
using TorteZa.Views.UserPages;
using TorteZa.Views._Shared;
using TorteZa.Views.ChatPages;
using TorteZa.Views.UserListPages;

using TorteZa.ViewModels;
using TorteZa.ViewModels.ChatPages;
using TorteZa.ViewModels.UserListPages;
using TorteZa.ViewModels.UserPagePages;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Helpers;

namespace TorteZa.Views.CommonPages
{
	public class MenuPage2 : ContentPage
        {
	    /// <summary>
	    /// Assigned only inside RlNameAndBalance, so it stays null until that getter first runs.
	    /// </summary>
	    Image _imgAvatar;
	    /// <summary>
	    /// The first access builds the whole header and caches it, so later reads return the same
	    /// layout; the constructor makes that first call.
	    /// </summary>
	    public View RlNameAndBalance {
		get {
		    if (_rlNameAndBalance == null) {
			_rlNameAndBalance = new RelativeLayout {
			    BackgroundColor = Color.White
			    , VerticalOptions = LayoutOptions.Fill
			    , Padding = new Thickness(0,0,0,0)
			    , HeightRequest = 125*AppHelper.FontX

		    	};

			// TimeSpan(5000, 0, 0, 0) is 5000 days, so a downloaded avatar is reused from cache
			// for that long.
			var avatarSource = new UriImageSource {
				CachingEnabled = true
				, CacheValidity = new TimeSpan(5000, 0, 0, 0)
			};
			avatarSource.SetBinding(UriImageSource.UriProperty, "ImgFilePath");

			_imgAvatar = new Image {
				Source = avatarSource
				, WidthRequest = 85*AppHelper.FontX
				, HeightRequest = 118*AppHelper.FontX
				, HorizontalOptions = LayoutOptions.Start
				, AutomationId = "Avatar"
			};
			var btnAvatar = new ContentButton {
				Content = _imgAvatar
				, HeightRequest = 118*AppHelper.FontX
			};
			// The command goes on the inner BtnImpl, so tapping the avatar invokes
			// QuestionnaireCommand.
			btnAvatar.BtnImpl.SetBinding(Button.CommandProperty, "QuestionnaireCommand");

			// Position and size use plain constants (2, 1, 85, 118), not scaled by FontX, while
			// the image itself requests FontX-scaled sizes.
			_rlNameAndBalance.Children.Add(btnAvatar
				, Constraint.Constant(2)
				, Constraint.Constant(1)
				, Constraint.Constant(85)
				, Constraint.Constant(118)
				);

			var imgExit = new Image {
				Source = ImageSource.FromResource("TorteZa.Images.exit.png")
				, HeightRequest = 30*AppHelper.FontX
				, VerticalOptions = LayoutOptions.Center
				, HorizontalOptions = LayoutOptions.Start
				, AutomationId = "exit.png"
			};
			var btnExit = new ContentButton {
				Content = imgExit
				, HeightRequest = 33*AppHelper.FontX
				, Padding = new Thickness(0,1,0,2)
				, VerticalOptions = LayoutOptions.Center
				, HorizontalOptions = LayoutOptions.Start
			};
			btnExit.BtnImpl.SetBinding(Button.CommandProperty, "LogoutCommand");

			// X is 40 units in from the parent's right edge and Y is 0, so a 400-wide parent puts
			// the exit button at x = 360; its size is 33*FontX square.
			_rlNameAndBalance.Children.Add(btnExit
				, Constraint.RelativeToParent((parent) => {
					return parent.Width - 40;
				}),Constraint.RelativeToParent((parent) => {
					return 0;
					}), 
				  Constraint.Constant(33*AppHelper.FontX),Constraint.Constant(33*AppHelper.FontX)
			);

			var lbNameWithAge = new MyLabel {
				FontAssetName = "8423.otf"
				, TextColor = Color.Black
				, HeightRequest = 24*AppHelper.FontX
				, VerticalOptions = LayoutOptions.Center
				, VerticalTextAlignment = TextAlignment.Center
				, FontSize = 14*AppHelper.FontX
			};
			var lbIPayMoney = new MyLabel {
				Text = "На Вашем счету: "
				, TextColor = Constant.GreenColor
				, FontSize = 12*AppHelper.FontX
			};
			lbNameWithAge.SetBinding(Label.TextProperty, "NameWithAge");

			// Placed 10 units right of the avatar and 1 below its top, so with the avatar at X=2
			// and Width=85 the name starts at x = 97.
			_rlNameAndBalance.Children.Add(lbNameWithAge, Constraint.RelativeToView(btnAvatar,(p,x) => {
			    return x.X + x.Width + 10;
			}), Constraint.RelativeToView(btnAvatar,(p,x) => {
			    return x.Y+1;
			    })
			);

			var lbAccountStatus = new MyLabel {
				TextColor = Color.Red
				, FontSize = 12*AppHelper.FontX
			};
			lbAccountStatus.SetBinding(Label.TextProperty, "AccountStatus");

			// Status, balance caption and button form a column aligned on the name's X, each 5
			// units below the previous control.
			_rlNameAndBalance.Children.Add(lbAccountStatus, Constraint.RelativeToView(lbNameWithAge,(p,x) => {
			    return x.X;
			}), Constraint.RelativeToView(lbNameWithAge, (p,x) => {
			    return x.Y + x.Height + 5;
			    })
			);

			_rlNameAndBalance.Children.Add(lbIPayMoney
			    , Constraint.RelativeToView(lbAccountStatus, (p,x) => {
				return x.X;
			    }), Constraint.RelativeToView(lbAccountStatus, (p,x) => {
				return x.Y + x.Height + 5;
				}));

			var lbMoney = new MyLabel {
				TextColor = Color.Red
				, FontSize = 12*AppHelper.FontX
			};
			lbMoney.SetBinding(Label.TextProperty, "LoveBalance");

			// The amount sits 1 unit right of the "На Вашем счету: " caption, on the same line.
			_rlNameAndBalance.Children.Add(lbMoney
			    , Constraint.RelativeToView(lbIPayMoney, (p,x) => {
				return x.X + x.Width + 1;
			    }), Constraint.RelativeToView(lbIPayMoney, (p,x) => {
				return x.Y;
				}));

			var imgBuyMoney = new Image {
				Source = ImageSource.FromResource("TorteZa.Images.icons.battonMoney.png")
			};
			var btnBuyMoney = new ContentButton {
				Content = imgBuyMoney
				, Padding = new Thickness(0,1,0,2)
				, HorizontalOptions = LayoutOptions.FillAndExpand
				, VerticalOptions = LayoutOptions.FillAndExpand
			};

			// The width is 9/10 of the space from the caption's X to the parent's right edge:
			// parent 320 and X 97 give (320-97)*9/10 = 200.7.
			_rlNameAndBalance.Children.Add(btnBuyMoney
			    , Constraint.RelativeToView(lbIPayMoney, (p,x) => {
				return x.X;
			    }), Constraint.RelativeToView(lbIPayMoney,  (p,x) => {
				return x.Y  + x.Height + 5;
			    }),
			    Constraint.RelativeToView(lbIPayMoney, (p,x) => {
				return (p.Width - x.X) * 9 / 10;
			    	}));

			var lbBuy = new MyLabel {
				Text = "Пополнить"
				, TextColor = Color.White
				, FontAssetName = "8423.otf"
			};

			// Offset 30% into the button's width and height; it is added after the button so it
			// draws on top, and its constraints refer to the button already in the layout.
			_rlNameAndBalance.Children.Add(lbBuy
				    , Constraint.RelativeToView(btnBuyMoney, (p,x) => {
					return x.X +  x.Width*3/10;
				    }), Constraint.RelativeToView(btnBuyMoney, (p,x) => {
					return x.Y + x.Height*3/10;
					    }
				    )
				   );
			btnBuyMoney.BtnImpl.SetBinding(Button.CommandProperty,"TopupCommand");

		    }
		    return _rlNameAndBalance;
		}
	    }

	    /// <summary>
	    /// A non-clickable section header between the two groups of menu items; its height scales
	    /// by Zoom rather than FontX.
	    /// </summary>
	    public Label LblMySettings {
		get {
		    if (_lblMySettings == null) {
			_lblMySettings = new MyLabel {
				BackgroundColor = Color.White
				,Text = "  Дополнительно"
				, TextColor = Color.FromRgb(140, 146, 156)
			};
			_lblMySettings.HeightRequest = 22*AppHelper.Zoom;
			
		    }
		    return _lblMySettings;
		}
	    }

		List<View> _menuControls;
		/// <summary>
		/// Row order must match both the stacking order and the indices chosen in the message
		/// handler; index 6 is the settings label, which no message selects.
		/// </summary>
		readonly View[][] rls;
		public MenuPage2() {
			Title = "Master";

			var stackContainer = new StackLayout {
				Orientation = StackOrientation.Vertical
				,Padding = new Thickness(0,0,0,0)
				, VerticalOptions = LayoutOptions.Fill
				,Spacing = 0
			};

			stackContainer.Children.Add(RlNameAndBalance);

			// GetBoxView is called for every slot because each separator needs its own instance; a
			// view can have only one parent.
			rls = new View[][]{
				new View[] {
				    GetBoxView(), GetBoxView(), MiMessages
				},
				new View[] {
				    GetBoxView(), GetBoxView(), MiNotifications
				}
				,
				new View[] {
				    GetBoxView() , GetBoxView() , MiVisitors
				},
				new View[] {
				    GetBoxView() , GetBoxView() , MiSeen
				},
				new View[] {
				    GetBoxView() , GetBoxView() , MiFavorites
				},
				new View[] {
				    GetBoxView() , GetBoxView() , MiIntersections
				},
				new View[] {
				    GetBoxView() , GetBoxView() , LblMySettings
				},
				new View[] {
				    GetBoxView() , GetBoxView() , MiOnline
				},
				new View[] {
				    GetBoxView() , GetBoxView() , MiDate
				},
				new View[] {
				    GetBoxView() , GetBoxView() , MiSearch
				},
				new View[] {
				    GetBoxView() , GetBoxView() , MiMostBeautifull
				},
				new View[] {
				    GetBoxView() , GetBoxView() , MiMostPopular
				},
				new View[] {
				    GetBoxView() , GetBoxView() , MiSupportService
				}
			};

			// Flattening rows into the stack is what gives each item its two separators above it.
			foreach(var row in rls)
			    foreach(var v in row)
				stackContainer.Children.Add(v);
			
			var content1 = new ScrollView() {
				Padding = new Thickness(0,0,0,0)
				, HorizontalOptions = LayoutOptions.Fill
				, VerticalOptions = LayoutOptions.Fill
				, Orientation = ScrollOrientation.Vertical
				, Content = stackContainer
				, BackgroundColor = Color.White
			};

			Content = content1;

			// Passing null as the source accepts the message from any MenuViewModel2 sender.
			MessagingCenter.Subscribe<MenuViewModel2,string>(this, "MenuHighlightChange", (MenuViewModel2 sender, string name) => {
				    // Defaults to the last row, so a name matching no branch highlights the
				    // support row; for example "OnlineScreen" picks rls[7], skipping the settings
				    // row at 6.
				    View[] curr = rls[rls.Length - 1];

				    if(name.Equals("ChatListScreen")) {
					curr = rls[0];
				    } else if (name.Equals("NotificationListScreen")) {
					curr = rls[1];
				    } else 
				    if(name.Equals("VisitorsScreen")) {
					curr = rls[2];
				    } else  if (name.Equals("SeenScreen")) {
					curr = rls[3];
				    } else if (name.Equals("FavoritesScreen")) {
					curr = rls[4];
				    } else if (name.Equals("IntersectionsScreen")) {
					curr = rls[5];
				    }else if (name.Equals("OnlineScreen")) {
					curr = rls[7];
				    } else if (name.Equals("DateScreen")) {
					curr = rls[8];
				    } else if (name.Equals("SearchScreen")) {
					curr = rls[9];
				    } else if (name.Equals("MostBeautifulScreen")) {
					curr = rls[10];
				    } else if (name.Equals("MostPopularScreen")) {
					curr = rls[11];
				    } else if (name.Equals("SupportServiceScreen")) {
					curr = rls[12];
				    } else if (name.Equals("QuestionnaireScreen")) {
					// Null makes highlight only clear every row, leaving none selected.
					curr = null;
				    }

				    highlight(curr,rls);
				}
				, null
			    );

 

		}

		/// <summary>
		/// Every menu-item getter follows the same pattern: create once on first access, cache in
		/// its field, and reuse it afterwards, so the constructor and any later reads share one
		/// instance.
		/// </summary>
		public TLMenuItem MiDate {
		    get {
			if (miDate == null)
			    miDate = new  TLMenuItem("Знакомства", "TorteZa.Images.icons.menu.znakomstvo.png",typeof(RecomendationScreenViewModel),"RunPageCommand",false, BaseViewModel.GetScreenParameter);
			return miDate;
		    }
		}

		public  TLMenuItem MiMessages {
		    get {
			// Unlike most items, this one also passes the names of the count and count-visibility
			// properties it binds to.
			if (miMessages == null)
			    miMessages = new  TLMenuItem( "Сообщения","TorteZa.Images.icons.menu.message.png",typeof(ChatsTelerikScreenViewModel),"RunPageCommand",true, BaseViewModel.GetScreenParameter, 6,"MessagesCount","IsMessagesCountVisible");

			return miMessages;
		    }
		}

		public TLMenuItem MiNotifications {
		    get {
			if(miNotifications == null)
			    miNotifications = new TLMenuItem("Уведомления", "TorteZa.Images.icons.menu.uvedomleniya.png",typeof(NotificationsListViewModel), "RunPageCommand",true,BaseViewModel.GetScreenParameter, 6, "NotificationsCount", "IsNotificationsCountVisible");
			return miNotifications;
		    }
		}
		public TLMenuItem MiVisitors {
		    get {
			if (miVisitors == null) {
			    miVisitors = new TLMenuItem("Посетители"
			     ,"TorteZa.Images.icons.menu.posetiteli.png"
			     ,typeof(VisitorsScreenViewModel)
			     ,"RunPageCommand",false,BaseViewModel.GetScreenParameter, 2);
			}

			return miVisitors;
		    }
		}

		public TLMenuItem MiSeen {
		    get {
			if(miSeen == null)
			   miSeen= new TLMenuItem ("Просмотренные"
				 ,"TorteZa.Images.icons.menu.prosmotr.png"
				   ,typeof(SeenScreenViewModel)
				 ,"RunPageCommand"
				 ,false
				 , BaseViewModel.GetScreenParameter
				 ,2
				);

			return miSeen;
		    }
		}


		public TLMenuItem MiFavorites {
		    get {
			if(miFavorites == null)
			    miFavorites = new TLMenuItem ("Избранные"
				 ,"TorteZa.Images.icons.menu.izbrannie.png"
				   ,typeof(FavoritesScreenViewModel)
				 ,"RunPageCommand"
				 ,false
				 , BaseViewModel.GetScreenParameter
				,3
				);
			    return miFavorites;
			}
		}


		public TLMenuItem MiIntersections {
		    get {
			if (miIntersections == null)
			    miIntersections = new TLMenuItem("Люди рядом","TorteZa.Images.icons.menu.lyudi_ryadom.png",typeof(IntersectionsScreenViewModel),"RunPageCommand", false, BaseViewModel.GetScreenParameter, 7);
			return miIntersections;
		    }
		}

		public TLMenuItem MiSupportService {
		    get {
			if(miSupportService == null)
			    miSupportService = new TLMenuItem("Сообщить об ошибке","TorteZa.Images.icons.menu.bug.png", typeof(ComplainScreenViewModel), "RunPageCommand", false, new UserV1(null));
			return miSupportService;
		    }
		}

		public TLMenuItem MiOnline {
		    get {
			if(miOnline == null)
			    miOnline = new  TLMenuItem("Онлайн","TorteZa.Images.icons.menu.online.png",typeof(OnlineTelerikScreenViewModel),"RunPageCommand",  false,BaseViewModel.GetScreenParameter, 6);
			return miOnline;
		    }
		}

		public TLMenuItem MiMostBeautifull {
		    get {
			if(miMostBeautifull == null)
			    miMostBeautifull  =new TLMenuItem("Самые красивые","TorteZa.Images.icons.menu.beautiful.png",typeof(MostBeautifulScreenViewModel),"RunPageCommand", false,BaseViewModel.GetScreenParameter,6);
			return miMostBeautifull;
		    }


		}

		public TLMenuItem MiMostPopular {
		    get {
			if(miMostPopular == null)
			    miMostPopular = new TLMenuItem("Самые популярные","TorteZa.Images.icons.menu.popular.png", typeof(MostPopularScreenViewModel), "RunPageCommand", false, BaseViewModel.GetScreenParameter);
			return miMostPopular;
		    }
		}
		

		public TLMenuItem MiSearch {
		    get {
			if(miSearch == null)
			    miSearch = new TLMenuItem("Поиск","TorteZa.Images.icons.menu.search.png", typeof(SearchScreenViewModel), "RunPageCommand", false, BaseViewModel.GetScreenParameter);
			return miSearch;
		    }
		}

	    /// <summary>
	    /// Backing fields for the lazy getters; each stays null until its getter first runs.
	    /// </summary>
	    TLMenuItem miDate,miMessages,miNotifications,miVisitors, miSeen;
	    TLMenuItem miFavorites, miIntersections, miSupportService, miOnline;
	    TLMenuItem miSearch, miMostPopular, miMostBeautifull, miLogout;
	    RelativeLayout _rlNameAndBalance;
	    Label _lblMySettings;

	    /// <summary>
	    /// Static so it can be called from the constructor's array initializer; highlight casts
	    /// slots 0 and 1 of every row to BoxView, so rows must start with these.
	    /// </summary>
	    public static BoxView GetBoxView() {
		return new BoxView {Color = Color.White, HeightRequest = 1 };
	    }
	    protected override void OnAppearing()
	    {
		base.OnAppearing();
	    }

	    /// <summary>
	    /// The parameter rls shadows the field; the constructor passes the field itself.
	    /// </summary>
	    void highlight(View[] selectedRow, View[][] rls) {

		// Every row is first reset to white, so only one row stays highlighted after each message.
		foreach(var rl in rls) {
		    ((BoxView) rl[0]).Color = Color.White;
		    ((BoxView) rl[1]).Color = Color.White;
		    // When the item is a ContentButton, its inner Content is colored rather than the
		    // button; a plain view such as the settings label is colored directly.
		    if(rl[2] is ContentButton) {
			((ContentButton) rl[2]).Content.BackgroundColor = Color.White;
		    } else
			rl[2].BackgroundColor = Color.White;
		}
		// With a null row the method stops after the reset, which is how QuestionnaireScreen
		// clears the highlight.
		if(selectedRow != null) {
		    ((BoxView) selectedRow[0]).Color = Constant.UnreadColor;
		    ((BoxView) selectedRow[1]).Color = Constant.UnreadColor;
		    if(selectedRow[2] is ContentButton) {
			((ContentButton) selectedRow[2]).Content.BackgroundColor = Constant.UnreadColor;
		    } else
			selectedRow[2].BackgroundColor = Constant.UnreadColor;
		}
	    }
	}
}

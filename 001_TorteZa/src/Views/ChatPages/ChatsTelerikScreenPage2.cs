using System.Collections.Generic;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels.ChatPages;
using TorteZa.Views._ListViews;
using TorteZa.Views._Shared;
using Xamarin.Forms;

namespace TorteZa.Views.ChatPages
{
    /// <summary>
    /// Conversation list with the filter tabs "Все", "Онлайн" and "Новые" above it. Taps are sent
    /// as MessagingCenter messages from this page, which ChatsTelerikScreenViewModel handles when
    /// it is this page's binding context.
    /// </summary>
    public class ChatsTelerikScreenPage2 : BaseScreenPage
    {
        public readonly ContentButton CbtnAllChats;
        public readonly ContentButton CbtnOnlineChats;
        public readonly ContentButton CbtnNewChats;

        private ChatListView _listChats;

        /// <summary>
        /// Tab labels by the view model's Mode they select.
        /// </summary>
        private readonly Dictionary<string, MyLabel> _tabLabels = new Dictionary<string, MyLabel>();

        public ChatsTelerikScreenPage2()
        {
            PageTitle = "Сообщения";
            CbtnAllChats = CreateTab("all", "Все", "AllChatsCommand");
            CbtnOnlineChats = CreateTab("online", "Онлайн", "OnlineChatsCommand");
            CbtnNewChats = CreateTab("unread", "Новые", "NewChatsCommand");
        }

        public ChatListView ListChats
        {
            get
            {
                if (_listChats == null)
                {
                    _listChats = new ChatListView() { VerticalOptions = LayoutOptions.FillAndExpand };
                    _listChats.SetBinding(ChatListView.ItemsProperty, "Chats");
                    // A tap on a row opens the conversation, a tap on the avatar the person.
                    _listChats.ItemSelected += (sender, e) => { MessagingCenter.Send(this, "ChatWasTapped", (Chat) e.SelectedItem); };
                    _listChats.PersonClicked += (sender, e) => { MessagingCenter.Send(this, "PersonWasTapped", (Chat) e.SelectedItem); };
                    // The list header opens the filter sheet with the same three choices as the tabs.
                    _listChats.HeaderClicked += (sender, e) => { ((ChatsTelerikScreenViewModel) BindingContext).ActionsCommand.Execute(null); };
                    // Every filter change reloads the list, whichever control chose the filter.
                    _listChats.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName == ChatListView.ItemsProperty.PropertyName)
                            Device.BeginInvokeOnMainThread(UpdateTabs);
                    };
                }
                return _listChats;
            }
        }

        protected override void InitControls()
        {
            var mainColumns = RelativeLayoutMainRegion;
            var tabs = new[] { CbtnAllChats, CbtnOnlineChats, CbtnNewChats };
            for (int i = 0; i < tabs.Length; i++)
            {
                mainColumns.Children.Add(tabs[i],
                                         Constraint.Constant(i * Width / 3),
                                         Constraint.Constant(SquareSizeUp),
                                         Constraint.Constant(Width / 3),
                                         Constraint.Constant(RowHeight));
            }
            mainColumns.Children.Add(ListChats,
                                     Constraint.Constant(0),
                                     Constraint.Constant(SquareSizeUp + RowHeight),
                                     Constraint.Constant(Width),
                                     Constraint.Constant(Height - SquareSizeUp - RowHeight));
            mainColumns.HeightRequest = Height;
            UpdateTabs();
            base.InitControls();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            lock (BindingContext)
            {
                ((ChatsTelerikScreenViewModel) BindingContext).PageIsShown = true;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((ChatsTelerikScreenViewModel) BindingContext).PageIsShown = false;
        }

        private ContentButton CreateTab(string mode, string text, string commandName)
        {
            var label = new MyLabel
            {
                Text = text,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            _tabLabels[mode] = label;
            var tab = new ContentButton { Content = label };
            tab.BtnImpl.SetBinding(Button.CommandProperty, commandName);
            return tab;
        }

        /// <summary>
        /// Marks the tab of the current filter in green.
        /// </summary>
        private void UpdateTabs()
        {
            var mode = ((ChatsTelerikScreenViewModel) BindingContext).Mode;
            foreach (var tab in _tabLabels)
            {
                tab.Value.TextColor = tab.Key == mode ? Constant.GreenColor : Color.Black;
            }
        }
    }
}

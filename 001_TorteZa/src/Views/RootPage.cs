/*
 * Builds the app's single master-detail shell and picks the menu and the first screen from the
 * stored login state. getPage creates it on the first call and returns the same instance after
 * that.
 */
using System;
using Xamarin.Forms;
using TorteZa.DAL;
using TorteZa.ViewModels;
using TorteZa.ViewModels.ChatPages;
using TorteZa.ViewModels.CommonPages;
using PushNotification.Plugin;



namespace TorteZa.Views
{
    public class RootPage : MasterDetailPage
    {
        static RootPage rp;

        public Page menuPage;
        RootPage() 
        {
            try
            {
                SearchScreenViewModel model = new SearchScreenViewModel();
                model.SelectBaseLocation();

            
                MenuViewModel2 vmMenu = MenuViewModel2.getMenu();
                menuPage = ViewFactory.CreatePage(this, vmMenu);
                if (UserDAL.GetLoginTicket() != null)
                    Master = menuPage;
                else
                {
                    // MasterDetailPage requires its Master to have a Title, so this blank page
                    // gets one and is shown in place of the menu until login.
                    Master = new ContentPage() { Title = " " };
                }
                if (UserDAL.GetLoginTicket() != null && UserDAL.CurrentUserId > 0)
                {

                    UserDAL.GetUserByIdAsync(MenuViewModel2.getMenu().GetUserByIdCallback, UserDAL.CurrentUserId);
                }



                BaseViewModel vm;
                // CurrentUser is checked as well as the ticket, so a user whose details are not
                // loaded yet lands on the login screen.
                if (UserDAL.GetLoginTicket() != null && UserDAL.CurrentUser != null )
                    vm = ChatsTelerikScreenViewModel.getScreen();
                else
                    vm = LoginViewModel.getScreen();

                Page p = ViewFactory.CreatePage(this, vm);
                Detail = p;
                if (!(vm is LoginViewModel))
                {
                    CrossPushNotification.Current.Register();
                    vmMenu.handleHighlight(vm);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so getPage still stores and returns a partly
                // built page.
                Helpers.Logger.ShowError("RootPage", ex.Message);
            }
        }

        public static RootPage getPage()
        {
            if (rp == null)
                rp = new RootPage();
            return rp;
        }

    
        }
        
    
}

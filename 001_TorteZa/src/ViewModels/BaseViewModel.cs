/*
 * Base view model that raises property-change notifications for data binding and caches a menu
 * view model per instance. Its static Navigation and GetScreenParameter are shared by every
 * subclass, and handler errors are logged through Navigation.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using TorteZa.ViewModels.CommonPages;

namespace TorteZa.ViewModels
{
	public class BaseViewModel : INotifyPropertyChanged
	{
        #region Property

        /*************************************************
		 * 
		 * 오직 모든 ViewModel에서만 사용하는 데이타만 선언한다.(재사용 되지 않는 것만...)
		 *  
		 *************************************************/
        public static object GetScreenParameter { get ; set; }
        public static ViewModelNavigation Navigation { get; set; }

        public virtual string Title { get; }

        private MenuViewModel2 _menu = null;
        /// <summary>
        /// Fetched from MenuViewModel2.getMenu on first read and cached; a null result is not
        /// cached, so getMenu runs again.
        /// </summary>
        public MenuViewModel2 Menu
        {
            get
            {
                if (_menu == null)
                {
                    _menu = TorteZa.ViewModels.CommonPages.MenuViewModel2.getMenu();
                }

                return _menu;

            }
        }

        #endregion

        protected BaseViewModel() { }

        /// <summary>
        /// Empty hooks that subclasses override; calling them on the base class does nothing.
        /// </summary>
        public virtual void RunSearchResultMore() { }
        public virtual void UpdatePage(){ }

        #region Property Changed event

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name, so a setter can call
        /// this without arguments.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch(Exception exc)
            {
                // A handler's exception does not reach the setter; its message is logged on the
                // main thread instead.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.MyDebug(exc.Message);
                });
            }
            
        }

        #endregion

    }
}

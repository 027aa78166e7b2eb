/*
 * Holds the login form as one shared instance that getScreen returns. Login and Password gate the
 * enter command. RunEnter passes both to UserDAL.LoginAsync, and the reply comes back in
 * SetResult. On success, SetResult loads the current user and lets the menu open that user's page.
 * Registration navigates to the registration screen, and the password reminder opens a web page.
 */
using System;
using System.Net.Http;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using TorteZa.DAL;
using TorteZa.Helpers;
using TorteZa.Interfaces;
using TorteZa.Models;
using TorteZa.Models.PageModels;
using TorteZa.ViewModels.PaymentPages;
using TorteZa.ViewModels.UserPagePages;
using XLabs.Ioc;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorteZa.ViewModels.CommonPages
{
  public class LoginViewModel : BaseViewModel
  {
    private string _login = "";
    private string _password = "";
    private ICommand _enterCommand;
    private ICommand _registrationCommand;
    private ICommand _remindPasswordCommand;

    /// <summary>
    /// Created on the first getScreen call and reused afterward, so a typed login persists.
    /// ComplainScreenViewModel reads it as the contact email.
    /// </summary>
    private static LoginViewModel lvm;
    private LoginViewModel()
    {
      _enterCommand = new Command(RunEnter, () => CanRunEnter);
      _registrationCommand = new Command(RunRegistration, () => true);
      _remindPasswordCommand = new Command(RunRemindPassword, () => CanRunRemindPassword);
    }


    public bool CanRunEnter
    {
      // Login is stored trimmed, so a login made only of spaces counts as empty and keeps Enter
      // disabled.
      get { return Login.Length > 0 && Password.Length > 0; }
    }

    public bool CanRunRemindPassword
    {
      get { return true; }
    }

    public ICommand EnterCommand
    {
      get { return _enterCommand; }
      set
      {
        if (_enterCommand == value)
          return;
        _enterCommand = value;
        OnPropertyChanged("EnterCommand");
      }
    }

    public ICommand RegistrationCommand
    {
      get { return _registrationCommand; }
      set
      {
        if (_registrationCommand == value)
          return;
        _registrationCommand = value;
        OnPropertyChanged("RegistrationCommand");
      }
    }

    public string Login
    {
      get { return _login; }
      set
      {
        // Trims before comparing, so setting " bob " when the value is already "bob" raises no
        // notice.
        string trimmedValue = value.Trim();
        if (_login == trimmedValue)
          return;
        _login = trimmedValue;
        OnPropertyChanged("Login");
        ((Command) EnterCommand).ChangeCanExecute();
      }
    }

    public string Password
    {
      get { return _password; }
      set
      {
        if (_password == value)
          return;
        _password = value;
        OnPropertyChanged("Password");
        ((Command) EnterCommand).ChangeCanExecute();
      }
    }

    public ICommand RemindPasswordCommand
    {
      get { return _remindPasswordCommand; }
      set
      {
        if (_remindPasswordCommand == value)
          return;
        _remindPasswordCommand = value;
        OnPropertyChanged("RemindPasswordCommand");
      }
    }

    public static LoginViewModel getScreen()
    {
      if (lvm == null)
      {
        lvm = new LoginViewModel();
      }
      // Clears the shared screen parameter each time the login screen is handed out.
      BaseViewModel.GetScreenParameter = null;
      return lvm;
    }

    public void RunEnter()
    {
      UserDAL.LoginAsync(this.SetResult, this.Login, this.Password);
    }

    public void RunRegistration()
    {
      BaseViewModel.Navigation.NavigateTo(RegistrationViewModel.getScreen(), this.GetType(), null);
    }

    public void RunRemindPassword()
    {
      Device.OpenUri(new Uri("https://www.dating-portal.example/Profile/RemindPassword"));
    }

    public void SetResult(string state)
    {
      // Only the exact string "1" counts as success; any other reply shows the wrong-login debug
      // message. On success the user is fetched by UserDAL.CurrentUserId, and Menu's callback
      // opens that user's own page.
      if (state == "1")
      {
        UserDAL.GetUserByIdAsync(Menu.GetUserByIdAndOpenMyPageCallback, UserDAL.CurrentUserId, false);
      }
      else
      {
        Navigation.MyDebug("Неверные логин или пароль");
      }
    }
  }
}

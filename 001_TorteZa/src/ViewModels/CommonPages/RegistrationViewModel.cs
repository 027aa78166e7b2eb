/*
 * Holds the registration form's fields for binding, checks them locally and sends them to the
 * server. RegisterCommand runs ValidateRegistrationInput and calls RunRegistration only when it
 * returns an empty string. The asynchronous reply arrives in SetResult, which on success loads the
 * new user and moves to the recommendation screen, and otherwise shows the error. getScreen hands
 * out one shared instance, so entered values are kept between visits.
 */
using System;

using System.Text.RegularExpressions;
using System.Windows.Input;

using Newtonsoft.Json;
using TorteZa.DAL;
using TorteZa.Models.PageModels;
using TorteZa.ViewModels.UserListPages;
using TorteZa.ViewModels.UserPagePages;

namespace TorteZa.ViewModels.CommonPages
{
    public class RegistrationViewModel : BaseViewModel
    {
        static RegistrationViewModel rvm;

        static Regex regex = new Regex("^([\\w\\.\\-]+)@([\\w\\-]+)((\\.(\\w){2,})+)$");

        public int CityId { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// The birth date parts are sent as given; validation does not check them.
        /// </summary>
        public int Year { get; set; }
        public int Month { get; set; }
        public int Day { get; set; }

        /// <summary>
        /// Validation treats 0 or below as no gender chosen.
        /// </summary>
        public int Gender { get; set; }

        ICommand _registerCommand;

        public ICommand RegisterCommand
        {
            get { return _registerCommand; }
            set
            {
                if (_registerCommand == value)
                    return;
                _registerCommand = value;
                OnPropertyChanged("RegisterCommand");
            }
        }

        /// <summary>
        /// Returns the message of the first failing check, in the order city, password, name,
        /// gender, email, or an empty string when all pass. A password of three characters passes
        /// and one of two fails.
        /// </summary>
        public string ValidateRegistrationInput()
        {
            if (this.CityId < 1)
                return "Необходимо выбрать город из списка.";

            if (String.IsNullOrEmpty(this.Password) || this.Password.Length < 3)
                return "Укажите пароль. Минимум 3 символа.";

            if (String.IsNullOrEmpty(this.Name))
                return "Укажите Ваше имя.";

            if (this.Gender <= 0)
                return "Укажите Ваш пол.";

            // A null or empty email gets the same message as a malformed one.
            if (String.IsNullOrEmpty(this.Email) == false)
            {
                Match match = regex.Match(this.Email);
                if (match.Success == false)
                    return "Укажите корректный email.";
            }
            else
                return "Укажите корректный email.";

            return "";
        }

        public void RunRegistration()
        {
            // The server reply is delivered to SetResult, not returned.
            UserDAL.RegistrationAsync(SetResult, this.CityId, this.Email, this.Name, this.Password, this.Year, this.Month, this.Day, this.Gender);
        }

        public void SetResult(string state)
        {
            // Only the exact reply "1" counts as success; any other text is shown as the error
            // detail.
            if (state == "1")
            {
                // The user fetch runs asynchronously, and navigation does not wait for it.
                UserDAL.GetUserByIdAsync(Menu.GetUserByIdCallback, UserDAL.CurrentUserId, false);

                Navigation.NavigateTo(
                    RecomendationScreenViewModel.getScreen(),
                    null, null);
            }
            else
            {
                Helpers.Logger.ShowError("Ошибка при регистрации", state);
            }
        }

        public RegistrationViewModel()
        {
            // The command checks the form as the page's button does, and sends it only when valid.
            _registerCommand = new Xamarin.Forms.Command(
                () =>
                {
                    string validationMessage = ValidateRegistrationInput();
                    if (validationMessage == "")
                        RunRegistration();
                    else
                        Helpers.Logger.ShowError("Ошибка при регистрации", validationMessage);
                },
                () => true
                );
        }

        /// <summary>
        /// Builds the instance once; every call clears the shared screen parameter.
        /// </summary>
        public static RegistrationViewModel getScreen()
        {
            if (rvm == null)
            {
                rvm = new RegistrationViewModel();
            }
            BaseViewModel.GetScreenParameter = null;

            return rvm;
        }

        public void NavigateToLogin()
        {
            Navigation.NavigateTo(LoginViewModel.getScreen(), null, null);
        }
    }
}

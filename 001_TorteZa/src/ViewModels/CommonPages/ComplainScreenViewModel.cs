/*
 * Backs a support form that serves two cases: a complaint about a member, or a report of app
 * problems when the member's Id is 0. One instance is kept in a static field and returned by
 * getScreen, which re-points it with reparent instead of building it again. reparent empties the
 * photo map, asks PhotoDAL for the member's photos, and pre-fills the text, topic, name and email
 * from the menu and login screen models. The photo reply arrives later through
 * GetUserPhotosCallback, which fills the map under a lock and raises change notices for the
 * photo-bound properties. RunLink posts the form through MailDAL, shows the reply and navigates
 * back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using TorteZa.DAL;
using TorteZa.Helpers;
using TorteZa.Models;
using TorteZa.Models.PageModels;
using TorteZa.ViewModels.PaymentPages;
using TorteZa.ViewModels.UserPagePages;
using Xamarin.Forms;

namespace TorteZa.ViewModels.CommonPages
{
  class ComplainScreenViewModel : BaseViewModel
  {
    private string _complainEmail = "";
    private string _complainName = "";
    private ICommand _complainSendCommand;
    private string _complainText = "";
    private string _complainTopic = "";
    public UserV1 person;
    private bool _isAnonymous;
    private bool _isPrivate;
    private ICommand _likeCommand;
    private ICommand _menuCommand;
    private string _message = "";
    private ICommand _photosCommand;
    private ICommand _profileCommand;
    private ICommand _uploadCommand;
    /// <summary>
    /// Keys are full-size photo URLs and every value is an empty string, so CanRunPhotos and
    /// PhotosText read only Count. reparent and the callback both lock on the map itself.
    /// </summary>
    private readonly Dictionary<Uri, string> photoUriMap = new Dictionary<Uri, string>();

    /// <summary>
    /// The shared instance that getScreen returns; it is null until the first call.
    /// </summary>
    private static ComplainScreenViewModel pvm;

    /// <summary>
    /// person must be non-null: reparent requests its photos and pre-fills the form from it.
    /// </summary>
    private ComplainScreenViewModel(UserV1 person)
    {
      // Only the menu and send commands are created. Like, Photos, Profile and Upload stay null
      // unless they are assigned through their setters.
      _menuCommand = new Command(RunMenu, () => CanRunMenu);
      _complainSendCommand = new Command(RunLink, () => CanRunLink);
      // Pre-fills the form for this person and requests its photos; reparent also runs on every
      // later reuse of the instance.
      reparent(person);
    }


    public bool CanRunLink
    {
      // Send is enabled only by a non-empty ComplainText. The other form setters also call
      // ChangeCanExecute, but their values never change this result.
      get { return !string.IsNullOrEmpty(ComplainText); }
    }

    public bool CanRunMenu
    {
      get { return true; }
    }

    public bool CanRunPhotos
    {
      get { return photoUriMap.Count > 0; }
    }

    public bool CanRunProfile
    {
      get { return true; }
    }

    public bool CanRunUpload
    {
      get { return true; }
    }

    public string ComplainEmail
    {
      get { return _complainEmail; }
      set
      {
        if (_complainEmail == value)
          return;
        _complainEmail = value;
        OnPropertyChanged("ComplainEmail");
        ((Command) ComplainSendCommand).ChangeCanExecute();
      }
    }

    public string ComplainName
    {
      get { return _complainName; }
      set
      {
        if (_complainName == value)
          return;
        _complainName = value;
        OnPropertyChanged("ComplainName");
        ((Command) ComplainSendCommand).ChangeCanExecute();
      }
    }

    public ICommand ComplainSendCommand
    {
      get { return _complainSendCommand; }
      set
      {
        if (_complainSendCommand == value)
          return;
        _complainSendCommand = value;
        OnPropertyChanged("ComplainSendCommand");
      }
    }

    public string ComplainText
    {
      get { return _complainText; }
      set
      {
        if (_complainText == value)
          return;
        _complainText = value;
        OnPropertyChanged("ComplainText");
        ((Command) ComplainSendCommand).ChangeCanExecute();
      }
    }

    public string ComplainTopic
    {
      get { return _complainTopic; }
      set
      {
        if (_complainTopic == value)
          return;
        _complainTopic = value;
        OnPropertyChanged("ComplainTopic");
        ((Command) ComplainSendCommand).ChangeCanExecute();
      }
    }

    public Uri CurImgFilePath
    {
      // Uses the member's BigImage when it is set; otherwise it uses the no-photo placeholder
      // chosen by Gender.
      get { return person != null && !string.IsNullOrEmpty(person.BigImage) ? new Uri(person.BigImage) : new Uri(Constant.ImagePathNoPhoto(person.Gender)); }
    }

    public string CurName
    {
      get { return person == null ? "" : person.Name; }
    }

    public Uri DatingFormUrl
    {
      get { return new Uri("https://www.dating-portal.example/Profile/datingformmobile/" + person.Id); }
    }

    public bool IsAnonymous
    {
      get { return _isAnonymous; }
      set
      {
        if (_isAnonymous == value)
          return;
        _isAnonymous = value;
        OnPropertyChanged("IsAnonymous");
      }
    }

    public bool IsPrivate
    {
      get { return _isPrivate; }
      set
      {
        if (_isPrivate == value)
          return;
        _isPrivate = value;
        OnPropertyChanged("IsPrivate");
      }
    }

    public ICommand LikeCommand
    {
      get { return _likeCommand; }
      set
      {
        if (_likeCommand == value)
          return;
        _likeCommand = value;
        OnPropertyChanged("LikeCommand");
      }
    }

    public ICommand MenuCommand
    {
      get { return _menuCommand; }
      set
      {
        if (_menuCommand == value)
          return;
        _menuCommand = value;
        OnPropertyChanged("MenuCommand");
      }
    }

    public string Message
    {
      get { return _message; }
      set
      {
        if (_message == value)
          return;
        _message = value;
        OnPropertyChanged("Message");
        ((Command) ComplainSendCommand).ChangeCanExecute();
      }
    }

    public ICommand PhotosCommand
    {
      get { return _photosCommand; }
      set
      {
        if (_photosCommand == value)
          return;
        _photosCommand = value;
        OnPropertyChanged("PhotosCommand");
      }
    }

    public string PhotosText
    {
      // Reads the count without the lock and appends a fixed suffix, so three photos show as "3
      // фото".
      get { return person == null ? "" : photoUriMap.Count + " фото"; }
    }


    public string PriceText
    {
      // Looked up again on every read, so the text reflects PaymentScreenViewModel's cost table at
      // the time the binding asks. It uses the same code the gift screen passes to payment.
      get { return PaymentScreenViewModel.PaymentCostDictionary["56777"] + " лав"; }
    }

    public ICommand ProfileCommand
    {
      get { return _profileCommand; }
      set
      {
        if (_profileCommand == value)
          return;
        _profileCommand = value;
        OnPropertyChanged("ProfileCommand");
      }
    }

    public ICommand UploadCommand
    {
      get { return _uploadCommand; }
      set
      {
        if (_uploadCommand == value)
          return;
        _uploadCommand = value;
        OnPropertyChanged("UploadCommand");
      }
    }

    /// <summary>
    /// If reparent throws on the shared instance (for example, when person is null and person.Id is
    /// read), the instance is dropped and a new one is built. The constructor calls reparent again
    /// with the same person, so an input that fails there also makes this method throw.
    /// </summary>
    public static ComplainScreenViewModel getScreen(UserV1 person)
    {
      if (pvm == null)
        pvm = new ComplainScreenViewModel(person);
      else
        try
        {
          pvm.reparent(person);
        }
        catch (Exception e)
        {
          pvm = new ComplainScreenViewModel(person);
        }

      // Set after the instance is ready, so the screen parameter names the person this screen now
      // shows.
      GetScreenParameter = person;
      return pvm;
    }

    /// <summary>
    /// Parses the reply as a JSON array of objects that carry a FullSizeUrl field. Each URL becomes
    /// a key, so a URL that repeats is counted once. The new keys are collected outside the lock
    /// and then merged in.
    /// </summary>
    public void GetUserPhotosCallback(string callbackResult)
    {
      var newMap = new Dictionary<Uri, string>();
      var photos = JArray.Parse(callbackResult);

      if (photos.Count > 0)
        foreach (var photo in photos)
        {
          var photoUrl = (string) photo["FullSizeUrl"];
          var photoId = (string) photo["id"];
          newMap[new Uri(photoUrl)] = "";
        }

      // Merges instead of replacing: keys already in the map stay. Only reparent's Clear empties
      // the map between members.
      lock (photoUriMap)
      {
        foreach (var key in newMap.Keys)
        {
          photoUriMap[key] = newMap[key];
        }

        // Raised after the merge so that bound views re-read PhotosText and CanRunPhotos with the
        // new count.
        OnPropertyChanged("PhotosText");
        OnPropertyChanged("CanRunPhotos");
        OnPropertyChanged("PhotosCommand");
      }
    }

    /// <summary>
    /// Writes the backing fields directly, so no change notices fire and the send command's
    /// CanExecute is not re-evaluated here.
    /// </summary>
    public void reparent(UserV1 person)
    {
      this.person = person;
      // The previous member's photos go; the new member's come with the reply.
      lock (photoUriMap)
        photoUriMap.Clear();
      // The photo request goes out before the form fields are filled; GetUserPhotosCallback
      // handles its reply.
      PhotoDAL.GetUserPhotosAsync(GetUserPhotosCallback, person.Id);
      // Id 0 selects the technical case: empty text, which keeps send disabled until the user
      // types, and the app-problems topic. Any other Id gives a complaint template with the Id
      // inserted at the end of the profile link, so Id 42 ends the link with 42.
      _complainText = person.Id == 0 ? "" : string.Format("Я считаю, что пользователь нарушает правила портала(укажите, что именно), привожу ссылку на страницу: http://www.dating-portal.example/{0}", person.Id);
      // Name and email come from the shared menu and login models. LoginViewModel.getScreen also
      // resets GetScreenParameter to null, which getScreen overwrites afterward.
      _complainName = MenuViewModel2.getMenu().NameWithAge;
      _complainEmail = LoginViewModel.getScreen().Login;
      _complainTopic = person.Id == 0 ? "Технические проблемы с приложением" : "Жалоба на пользователя";
    }

    /// <summary>
    /// Sends the name, the current user Id, the text and the topic. ComplainEmail, Message,
    /// IsAnonymous and IsPrivate are not sent.
    /// </summary>
    public void RunLink()
    {
      MailDAL.WriteUsAsync(callbackResult =>
      {
        // A null reply, or one longer than 30 characters, is replaced by a fixed "could not reach
        // the server" message. A short reply such as "OK" is shown unchanged. In every case a
        // dialog appears and the screen navigates back.
        if (callbackResult == null || callbackResult.Length > 30)
          callbackResult = "Не удалось связаться с сервером!";
        Navigation.MessageBox("Служба поддержки", callbackResult);
        MenuViewModel2.navigateBack();
      }, ComplainName, UserDAL.CurrentUserId, ComplainText, ComplainTopic);
    }

    /// <summary>
    /// Opens the menu, then broadcasts "MenuWasRun" through MessagingCenter with this instance as
    /// the sender and an empty StringBuilder as the payload.
    /// </summary>
    public void RunMenu()
    {
      Navigation.ShowMenu();
      MessagingCenter.Send(this, "MenuWasRun", new StringBuilder());
    }
  }
}

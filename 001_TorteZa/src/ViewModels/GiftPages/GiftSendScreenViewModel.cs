/*
 * Drives the screen for sending a gift to a member. It shows the member's name, avatar, photo
 * count and last visit, and the gift's price in currency or moderation points. One static instance
 * is reused: getScreen builds it or re-points it with reparent and then sets the avatar URI. The
 * photo count arrives later through GetUserPhotosCallback. RunLink builds a PaymentModel from the
 * form and the current user's balances and hands it to the payment screen, so nothing is sent from
 * here. RunAvatar opens the member's profile screen and passes along the current screen parameter.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using TorteZa.DAL;
using TorteZa.Helpers;
using TorteZa.Interfaces;
using TorteZa.Models;
using TorteZa.Models.PageModels;
using TorteZa.ViewModels.PaymentPages;
using TorteZa.ViewModels.UserPagePages;
using Xamarin.Forms;

namespace TorteZa.ViewModels.GiftPages
{
  class GiftSendScreenViewModel 
    : BaseViewModel, 
    IPageTitleNameAndCityViewModel

  {
    public int GiftId;
    public UserV1 person;
    private ICommand _avatarCommand;
    private ICommand _giftSendCommand;
    private bool _isAnonymous;
    private bool _isPrivate;
    private ICommand _likeCommand;
    private ICommand _menuCommand;
    private string _message = "";
    private ICommand _photosCommand;
    private ICommand _profileCommand;
    private ICommand _uploadCommand;
    /// <summary>
    /// Keys are full-size photo URLs with empty values; only Count is read, through CanRunPhotos
    /// and PhotosText.
    /// </summary>
    private readonly Dictionary<Uri, string> photoUriMap = new Dictionary<Uri, string>();

    /// <summary>
    /// The shared instance that getScreen returns and re-points; it is null until the first call.
    /// </summary>
    private static GiftSendScreenViewModel pvm;

    /// <summary>
    /// Takes no lock because the instance is not shared yet. The model and its User must be
    /// non-null, since person.Id is read here.
    /// </summary>
    private GiftSendScreenViewModel(GiftSendModel model)
    {
      GiftId = model.GiftId;
      person = model.User;
      _menuCommand = new Command(RunMenu, () => CanRunMenu);
      _avatarCommand = new Command(RunAvatar, () => true);
      _giftSendCommand = new Command(RunLink, () => CanRunLink);
      PhotoDAL.GetUserPhotosAsync(GetUserPhotosCallback, person.Id);
    }


    public bool CanRunLink
    {
      // Always true, so the ChangeCanExecute call in Message's setter never changes whether the
      // gift can be sent.
      get { return true; }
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

    public Uri CurImgFilePath
    {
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

    public ImageSource GiftFilePath
    {
      // GiftId selects embedded resources under TorteZa.Images.Gifts: GiftId 7 loads g7.png here
      // and b7_large.png for the big image.
      get { return ImageSource.FromResource("TorteZa.Images.Gifts.g" + GiftId + ".png"); }
    }

    public ImageSource GiftFilePathBig
    {
      get { return ImageSource.FromResource("TorteZa.Images.Gifts.b" + GiftId + "_large.png"); }
    }

    public ICommand GiftSendCommand
    {
      get { return _giftSendCommand; }
      set
      {
        if (_giftSendCommand == value)
          return;
        _giftSendCommand = value;
        OnPropertyChanged("GiftSendCommand");
      }
    }

    public Uri ImgFilePath { get; private set; }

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

    public bool IsCorrMan
    {
      // A null person counts as true. This flag is passed to Util together with the last visit
      // time.
      get { return person == null || person.Gender; }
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

    public string LastCorrespondentVisit
    {
      // Util builds the text from the gender flag and the visit time; without a person the time is
      // DateTime.MinValue.
      get { return Util.GetWasOnSiteTextByDateTime(IsCorrMan, LastCorrVisitTime); }
    }

    public DateTime LastCorrVisitTime
    {
      get
      {
        return person == null
          ? DateTime.MinValue
          : person.LastVisitDate;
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

    public string LoveBalance
    {
      // CurrentUser is a JSON object. Its Cash field is shown with a "tl" suffix, or an empty
      // string when no user is set.
      get { return UserDAL.CurrentUser != null ? UserDAL.CurrentUser["Cash"] + " tl" : ""; }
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
        ((Command) GiftSendCommand).ChangeCanExecute();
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
      get { return person == null ? "" : photoUriMap.Count + " фото"; }
    }


    public string PriceText
    {
      get
      {
        // Requires a logged-in user, because Cash and MP are read from UserDAL.CurrentUser.
        var priceCash = PaymentScreenViewModel.PaymentCostDictionary["56777"];
        const int modPoints = 50;
        // The points price is the cash price times 50, so a cash price of 3 gives 150 points.
        var priceMP = priceCash*modPoints;
        var cash = (int) UserDAL.CurrentUser["Cash"];
        var mps = (int) UserDAL.CurrentUser["MP"];
        // The point counts get a suffix that Util.sklonChislo chooses from the three forms passed
        // to it, followed by the user's available cash and points.
        return priceCash + " лав или " + priceMP + Util.sklonChislo(priceMP, " балл", " балла", " баллов") + " модерации  / доступно " + cash + " лав и " + mps +
               Util.sklonChislo(mps, " балл", " балла", " баллов") + " модерации" ;
      }
    }

    public string PriceTL
    {
      get { return PaymentScreenViewModel.PaymentCostDictionary["56777"] + " tl"; }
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

    public string Title
    {
      get { return CurName; }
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

    public event EventHandler TitleChanged;

    /// <summary>
    /// Returns the shared screen model. If re-pointing the old one throws, a fresh instance
    /// replaces it.
    /// </summary>
    public static GiftSendScreenViewModel getScreen(GiftSendModel model)
    {
      if (pvm == null)
      {
        pvm = new GiftSendScreenViewModel(model);
      }
      else
      {
        try
        {
          // reparent keeps Message, IsAnonymous and IsPrivate, so a reused screen shows the
          // previous entries.
          pvm.reparent(model);
        }
        catch (Exception)
        {
          pvm = new GiftSendScreenViewModel(model);
        }
      }

      GetScreenParameter = model;
      // Runs on every path, so the avatar always follows the new model. An image path that starts
      // with a slash is site-relative and gets the site root prepended. An absolute path is used
      // as-is, and an empty one falls back to the gender placeholder.
      pvm.ImgFilePath = !string.IsNullOrEmpty(model.User.Image)
        ? new Uri(model.User.Image.StartsWith("/") ? ("https://www.dating-portal.example" + model.User.Image) : model.User.Image)
        : new Uri(Constant.ImagePathNoPhoto(model.User.Gender));


      return pvm;
    }

    /// <summary>
    /// Takes a JSON array of photo objects. Keys are added to the existing map, which only
    /// reparent empties, so a repeated URL is counted once.
    /// </summary>
    public void GetUserPhotosCallback(string callbackResult)
    {
      var newMap = new Dictionary<Uri, string>();
      var photos = JArray.Parse(callbackResult);

      if (photos.Count > 0)
        foreach (var photo in photos)
        {
          var photoUrl = (string)photo["FullSizeUrl"];
          newMap[new Uri(photoUrl)] = "";
        }

      lock (photoUriMap)
      {
        foreach (var key in newMap.Keys)
        {
          photoUriMap[key] = newMap[key];
        }

        OnPropertyChanged("PhotosText");
        OnPropertyChanged("CanRunPhotos");
        // Also re-evaluates PhotosCommand's CanExecute, but only when a command has been assigned,
        // because none is created here.
        if (PhotosCommand != null)
          ((Command) PhotosCommand).ChangeCanExecute();
        OnPropertyChanged("PhotosCommand");
      }
    }

    public void pushDetailScreen(UserV1 person)
    {
      // Forwards the current screen parameter, which getScreen set to the GiftSendModel, together
      // with this screen's type.
      var screenParameter = GetScreenParameter;
      Navigation.NavigateTo(PersonScreenViewModel.getScreen(person), GetType(), screenParameter);
    }


    /// <summary>
    /// Changes only the gift and the recipient, whose photos replace the previous ones. Message,
    /// IsAnonymous and IsPrivate keep their values from the previous use.
    /// </summary>
    public void reparent(GiftSendModel model)
    {
      GiftId = model.GiftId;
      person = model.User;
      lock (photoUriMap)
        photoUriMap.Clear();
      PhotoDAL.GetUserPhotosAsync(GetUserPhotosCallback, person.Id);
    }

    public void RunAvatar()
    {
      pushDetailScreen(person);
    }

    public void RunLink()
    {
      var jobj = UserDAL.CurrentUser;
      // Does nothing when no user is logged in.
      if (jobj == null)
        return;

      // The model captures the cash and MP balances at this moment. isShowAll is the inverse of
      // IsPrivate, so a private gift sends false.
      var model = new PaymentModel { code = "56777", toUserId = person.Id, fromUserCash = (int)jobj["Cash"], fromUserMP = (int)jobj["MP"], text = Message, isAnonym = IsAnonymous, isShowAll = !IsPrivate, giftId = GiftId };
      var screenParameter = BaseViewModel.GetScreenParameter;
      BaseViewModel.Navigation.NavigateTo(PaymentScreenViewModel.getScreen(model), this.GetType(), screenParameter);
    }

    public void RunMenu()
    {
      // Opens the menu, then broadcasts "MenuWasRun" through MessagingCenter with this instance as
      // the sender and an empty StringBuilder as the payload.
      Navigation.ShowMenu();
      MessagingCenter.Send(this, "MenuWasRun", new StringBuilder());
    }


    public bool IsOnline { get; private set; }

    public string TitleCity
    {
      // The title shows no city; TitleName, like Title, mirrors CurName.
      get { return ""; }
    }

    public string TitleName
    {
      get { return CurName; }
    }
  }
}

namespace TorteZa
{
  using Xamarin.Forms;

  /// <summary>
  /// Shared colours, fonts, placeholder images and layout sizes.
  /// </summary>
  public static class Constant
  {
    public static Color BackColor = new Color(239, 235, 216);

    public static Color BackgroundTitlePopup = Color.White;

    /// <summary>
    /// Scheme prefix only, kept to put in front of addresses that lack one.
    /// </summary>
    public const string HttpsHttp = "https:";

    /// <summary>
    /// Ширина ячейки
    /// </summary>
    public static int CellWidth = (int)(AppHelper.ScreenSize.Width / 4.5);

    /// <summary>
    /// Высота ячейки
    /// </summary>
    public static int CellHeight = (int)(CellWidth / Constant.PhotoSizeSmall_85_118);

    /// <summary>
    /// Изначально отображаемое количество сообщений в чате
    /// </summary>
    public const int CountOfMessagesShownInitially = 10;

    /// <summary>
    /// Количество сообщений, загружаемое при вызове LoadMore
    /// </summary>
    public const int CountOfMessagesToLoadMore = 100;

    /// <summary>
    /// Several font names point to the same two files, so changing one file changes every alias
    /// that uses it.
    /// </summary>
    public const string AidarBoldFont = "8423.otf";

    public const string AidarFont = "8422.otf";

    public const string SitkaItalicFont = "8422.otf";

	public const string SitkaNormalFont = "8422.otf";

    public const string TahomaBoldFont = "8423.otf";

    public const string TahomaFont = "8422.otf";

    /// <summary>
    /// Путь к картинке "нет фото" для мужчины
    /// </summary>
    public const string ImagePathNoPhotoM = "https://media.example/images/user/no_photo_340x472_m.png";

    /// <summary>
    /// Путь к картинке "нет фото" для женщины
    /// </summary>
    public const string ImagePathNoPhotoW = "https://media.example/images/user/no_photo_425x590_w.png";

    /// <summary>
    /// Путь к картинке "нет фото" для мужчины большая (на весь экран)
    /// </summary>
    public const string ImagePathNoPhotoBigM = "TorteZa.Images.User.no_photo_825x1180_m.png";

    /// <summary>
    /// Путь к картинке "нет фото" для женщины большая (на весь экран)
    /// </summary>
    public const string ImagePathNoPhotoBigW = "TorteZa.Images.User.no_photo_825x1180_w.png";

    /// <summary>
    /// Путь к картинке для мужчины: фото ожидает модерации
    /// </summary>
    public const string ImagePathNoPhotoModerationM = "https://media.example/images/user/not_moder_160x222_m.png";

    /// <summary>
    /// Путь к картинке для женщины: фото ожидает модерации
    /// </summary>
    public const string ImagePathNoPhotoModerationW = "https://media.example/images/user/not_moder_160x222_w.png";

    /// <summary>
    /// Путь к картинке для мужчины: фото ожидает модерации, большая (на весь экран)
    /// </summary>
    public const string ImagePathNoPhotoModerationBigM = "TorteZa.Images.User.not_moder_850x1180_m.png";

    /// <summary>
    /// Путь к картинке для женщины: фото ожидает модерации, большая (на весь экран)
    /// </summary>
    public const string ImagePathNoPhotoModerationBigW = "TorteZa.Images.User.not_moder_850x1180_w.png";

    public static readonly Color GreenColor = Color.FromRgb(101, 152, 51);

    /// <summary>
    /// Number of items in a row of a grid.
    /// </summary>
    public const int RowLength = 3;

    /// <summary>
    /// Идентификатор подарка
    /// </summary>
    public static int[] vGiftId = new int[] { 74, 75, 76, 77, 78, 79, 80, 81, 82, 83, 84, 85, 86, 87, 88, 89, 90, 91, 92, 93, 94, 95, 96, 97, 98, 99, 100, 101, 102, 103, 104, 105, 106, 107, 108, 109, 110, 111, 112, 113, 114, 115, 116, 117, 118, 119, 120, 121, 122, 123, 124, 125, 126, 127, 128, 129, 130, 131, 132, 133, 201, 202, 203, 204, 205, 206, 207, 208, 209, 210, 211, 212, 213, 214, 215, 216, 217, 218, 219, 220 };

    public static readonly Color UnreadColor = Color.FromRgb(226, 235, 213);

    /// <summary>
    /// Количество непрочитанных сообщений
    /// </summary>
    public static int NewMessagesCount = 0;

    /// <summary>
    /// Количество непрочитанных рекомендаций или подарков
    /// </summary>
    public static int NewNotificationsCount = 0;

    /// <summary>
    /// Размеры изображения маленькие
    /// </summary>
    public static string ImageSizeSmall = "85x118xC";

    /// <summary>
    /// Размеры изображения стандартные
    /// </summary>
    public static string ImageSizeStandart = "160x222xC";

    /// <summary>
    /// Width over height of the small photo size, 85 / 118 ≈ 0.7203; the double cast keeps it from
    /// being integer division, which would give 0.
    /// </summary>
    public const double PhotoSizeSmall_85_118 = 85 / (double)118;

    /// <summary>
    /// true selects the male image, false the female one; the same applies to the three helpers
    /// below.
    /// </summary>
    public static string ImagePathNoPhoto(bool isMan)
    {
      return isMan ? Constant.ImagePathNoPhotoM : Constant.ImagePathNoPhotoW;
    }

    public static string ImagePathNoPhotoBig(bool isMan)
    {
      return isMan ? Constant.ImagePathNoPhotoBigM : Constant.ImagePathNoPhotoBigW;
    }

    public static string ImagePathNoPhotoModeration(bool isMan)
    {
      return isMan ? Constant.ImagePathNoPhotoModerationM : Constant.ImagePathNoPhotoModerationW;
    }

    public static string ImagePathNoPhotoModerationBig(bool isMan)
    {
      return isMan ? Constant.ImagePathNoPhotoModerationBigM : Constant.ImagePathNoPhotoModerationBigW;
    }
  }
}

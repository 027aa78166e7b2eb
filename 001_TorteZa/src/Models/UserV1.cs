/*
 * Builds a profile model from a JSON object and exposes it for data binding. The constructor reads
 * fixed keys from the JObject and parses dates with the ru-RU culture. It derives IsOnline from
 * the last visit time, splits a three-part Location string into country, region and city ids, and
 * picks an image path from the photo field and gender. Questionnaire answers pass through
 * GetAnswer into properties whose setters raise PropertyChanged, while identity, status and
 * location values are plain auto-properties. SetProperty and GetProperty read and write a subset
 * of the answers by name, and the display helpers derive name-with-age strings, a shortened name,
 * a resized image path and a cached Uri.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using TorteZa.Helpers;
using Xamarin.Forms;

namespace TorteZa.Models
{
    /// <summary>
    /// Implements INotifyPropertyChanged so bound views refresh when an answer property changes.
    /// Only setters that call OnPropertyChanged notify, so changing Id, Name, Image or the other
    /// auto-properties after construction does not update a binding.
    /// </summary>
    public class UserV1 : INotifyPropertyChanged
    {
        public bool IsEndOfListItem;
        /// <summary>
        /// Cache behind the Uri property. It is filled from Image on first read and replaced only
        /// through the Uri setter.
        /// </summary>
        private Uri _uri;


        /// <summary>
        /// Backing field for QuestNationality; the other answer fields are declared further down.
        /// </summary>
        private string questNationality;

        /// <summary>
        /// Passing null builds an empty placeholder with a no-photo image, zero counts and an empty
        /// Name; otherwise the values are read from the JObject. Id, Age, PhotoCount,
        /// AccountStatus, Gender, LastVisitDate and Location are read without a presence check,
        /// whereas IsFavorite, IsBaned and Range keep their defaults when absent.
        /// </summary>
        public UserV1(JObject user = null)
        {
            if (user != null)
            {
                // Id, Name, Age, PhotoCount and AccountStatus are auto-properties, so assigning
                // them here raises no PropertyChanged.
                Id = (int)user["Id"];
                Name = (string)user["Name"];
                // The ru-RU culture reads numeric date text with the day before the month, so the
                // server's date strings must follow that order.
                IFormatProvider culture = new CultureInfo("ru-RU");
                LastVisitDate = DateTime.Parse((string) user["LastVisitDate"], culture);
                // A missing DateBirth key leaves DateTime.MinValue as the marker for no birth date
                // instead of attempting a parse.
                DateBirth = user["DateBirth"] == null ? DateTime.MinValue : DateTime.Parse((string) user["DateBirth"], culture);
                // Computed once, against the device's local clock, and never recomputed. The
                // cutoff is ten minutes before now, so a visit 5 minutes ago counts as online and
                // one 15 minutes ago does not. It depends on LastVisitDate being parsed first.
                IsOnline = LastVisitDate > DateTime.Now.AddMinutes(-10);
                Age = (int) user["Age"];
                PhotoCount = (int) user["PhotoCount"];

                // GetAnswer maps a missing or empty value to null, so unanswered questions stay
                // null rather than empty strings.
                QuestPlace = GetAnswer(user["QuestPlace"]);
                // QuestAboutme is cast directly and falls back to an empty string, so in this
                // branch it is never null, unlike the fields filled through GetAnswer.
                QuestAboutme = (string) user["QuestAboutme"] ?? "";

                QuestHeight = GetAnswer(user["QuestHeight"]);
                QuestWeight = GetAnswer(user["QuestWeight"]);
                QuestNationality = GetAnswer(user["QuestNationality"]);
                QuestMarried = GetAnswer(user["QuestMarried"]);
                QuestLifePriority = GetAnswer(user["QuestLifePriority"]);

                AccountStatus = (int) user["AccountStatus"];

                QuestAppearanceBody = GetAnswer(user["QuestAppearanceBody"]);
                QuestAppearanceHairColor = GetAnswer(user["QuestAppearanceHairColor"]);
                QuestAppearanceEyeColor = GetAnswer(user["QuestAppearanceEyeColor"]);


                QuestReligion = GetAnswer(user["QuestReligion"]);
                QuestReligionRelation = GetAnswer(user["QuestReligionRelation"]);

                QuestEducation = GetAnswer(user["QuestEducation"]);
                QuestLanguages = GetAnswer(user["QuestLanguages"]);
                QuestTatarLanguageSkill = GetAnswer(user["QuestTatarLanguageSkill"]);

                QuestBusiness = GetAnswer(user["QuestBusiness"]);
                QuestFinancialStatus = GetAnswer(user["QuestFinancialStatus"]);
                QuestProfStatus = GetAnswer(user["QuestProfStatus"]);

                QuestChilds = GetAnswer(user["QuestChilds"]);
                QuestHouseType = GetAnswer(user["QuestHouseType"]);
                QuestTransport = GetAnswer(user["QuestTransport"]);
                QuestCottage = GetAnswer(user["QuestCottage"]);

                QuestSmoke = GetAnswer(user["QuestSmoke"]);
                QuestAlcohol = GetAnswer(user["QuestAlcohol"]);

                QuestTraveling = GetAnswer(user["QuestTraveling"]);
                QuestImigration = GetAnswer(user["QuestImigration"]);
                QuestMeetingFor = GetAnswer(user["QuestMeetingFor"]);

                PartnerAgeFrom = GetAnswer(user["PartnerAgeFrom"]);
                PartnerAgeTo = GetAnswer(user["PartnerAgeTo"]);
                PartnerHeightFrom = GetAnswer(user["PartnerHeightFrom"]);
                PartnerHeightTo = GetAnswer(user["PartnerHeightTo"]);
                PartnerLookingFor = GetAnswer(user["PartnerLookingFor"]);

                // Location is expected as three underscore-separated integers: "7_45_120" sets
                // CountryId 7, RegionId 45 and CityId 120. Any other part count leaves all three
                // ids at 0, and a part that is not an integer makes int.Parse throw.
                String[] arr = user["Location"].ToString().Split('_');
                if (arr.Length == 3)
                {
                    CountryId = int.Parse(arr[0]);
                    RegionId = int.Parse(arr[1]);
                    CityId = int.Parse(arr[2]);
                }


                // Optional flag: when the key is absent, IsFavorite keeps false.
                if (user["IsFavorite"] != null)
                {
                    IsFavorite = (bool) user["IsFavorite"];
                }

                // The source key is spelled IsBaned and feeds IsBanned; it stays false when
                // absent.
                if (user["IsBaned"] != null)
                {
                    IsBanned = (bool) user["IsBaned"];
                }
                // Range stays 0 when the key is absent.
                if (user["Range"] != null)
                {
                    Range = (double)user["Range"];
                }
                // Gender is true only for the value 1. It must be set before the photo branch
                // below, because the no-photo fallback depends on it.
                Gender = (int) user["Gender"] == 1;

                // A missing or empty Photo falls back to a gender-specific no-photo path from
                // Constant.
                if (!string.IsNullOrEmpty((string) user["Photo"]))
                {
                    string url = (string)user["Photo"];
                    // URLs containing "not_moder" are stored unchanged; all others go through
                    // ImageHelper.GetImageUri85.
                    if (url.Contains("not_moder"))
                    {
                        Image = url;
                    }
                    else
                    {
                        Image = ImageHelper.GetImageUri85(url);
                    }
                }
                else
                {
                    Image = Constant.ImagePathNoPhoto(Gender);
                }
            }
            else
            {
                // The placeholder asks Constant for the no-photo image with true. Gender itself is
                // not assigned here and keeps its default.
                Image = Constant.ImagePathNoPhoto(true);
                Id = 0;
                Name = "";
                IsOnline = false;
                Age = 0;
                PhotoCount = 0;
            }
        }

        public int Age { get; set; }

        /// <summary>
        /// Returns "" for a null or empty Image. If Image contains Constant.ImageSizeStandart,
        /// every occurrence is replaced with "690x590xR"; otherwise Image comes back unchanged, so
        /// no-photo and unsized paths pass through as they are.
        /// </summary>
        public string BigImage
        {
            get
            {
                if (string.IsNullOrEmpty(Image)) return "";

                if (Image.Contains(Constant.ImageSizeStandart)) return Image.Replace(Constant.ImageSizeStandart, "690x590xR");
                return Image;
            }
        }


        public int CityId { get; set; }


        public int CountryId { get; set; }

        /// <summary>
        /// True only when the source Gender value was 1.
        /// </summary>
        public bool Gender { get; set; }

        public int Id { get; set; }


        public int AccountStatus { get; set; }

        /// <summary>
        /// Set by the constructor. As an auto-property it raises no PropertyChanged, and changing
        /// it later does not reset the Uri already cached in _uri.
        /// </summary>
        public string Image { get; set; }

        public bool IsBanned { get; set; }
        public bool IsFavorite { get; set; }
        public bool IsOnline { get; set; }

        public DateTime LastVisitDate { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// An Age of 0, as in the placeholder, drops the suffix. Name "Anna" with Age 30 gives
        /// "Anna, 30"; with Age 0 it gives just "Anna".
        /// </summary>
        public string NameWithAge
        {
            get
            {
                if (Age > 0)
                {
                    return $"{Name}, {Age}";
                }
                else
                {
                    return Name;
                }
            }

        }

        public int PhotoCount { get; set; }


        /// <summary>
        /// Answer properties from here on share one pattern. The setter stores the value and raises
        /// PropertyChanged under its own name, which CallerMemberName supplies. It does this even
        /// when the new value equals the old one.
        /// </summary>
        public string QuestLifePriority
        {
            get { return questLifePriority; }
            set
            {
                questLifePriority = value;
                OnPropertyChanged();
            }
        }

        public string QuestAboutme
        {
            get { return questAboutme; }
            set
            {
                questAboutme = value;
                OnPropertyChanged();
            }
        }

        public DateTime DateBirth
        {
            get { return dateBirth; }
            set
            {
                dateBirth = value;
                OnPropertyChanged();
            }
        }

        public string PartnerLookingFor
        {
            get { return partnerLookingFor; }
            set
            {
                partnerLookingFor = value;
                OnPropertyChanged();
            }
        }

        public string PartnerHeightFrom
        {
            get { return partnerHeightFrom; }
            set
            {
                partnerHeightFrom = value;
                OnPropertyChanged();
            }
        }

        public string PartnerHeightTo
        {
            get { return partnerHeightTo; }
            set
            {
                partnerHeightTo = value;
                OnPropertyChanged();
            }
        }

        public string PartnerAgeFrom
        {
            get { return partnerAgeFrom; }
            set
            {
                partnerAgeFrom = value;
                OnPropertyChanged();
            }
        }

        public string PartnerAgeTo
        {
            get { return partnerAgeTo; }
            set
            {
                partnerAgeTo = value;
                OnPropertyChanged();
            }
        }

        public string QuestAppearanceHairColor
        {
            get { return questAppearanceHairColor; }
            set
            {
                questAppearanceHairColor = value;
                OnPropertyChanged();
            }
        }

        public string QuestAppearanceEyeColor
        {
            get { return questAppearanceEyeColor; }
            set
            {
                questAppearanceEyeColor = value;
                OnPropertyChanged();
            }
        }

        public string QuestAlcohol
        {
            get { return questAlcohol; }
            set
            {
                questAlcohol = value;
                OnPropertyChanged();
            }
        }

        public string QuestChilds
        {
            get { return questChilds; }
            set
            {
                questChilds = value;
                OnPropertyChanged();
            }
        }

        public string QuestEducation
        {
            get { return questEducation; }
            set
            {
                questEducation = value;
                OnPropertyChanged();
            }
        }

        public string QuestHeight
        {
            get { return questHeight; }
            set
            {
                questHeight = value;
                OnPropertyChanged();
            }
        }

        public string QuestMarried
        {
            get { return questMarried; }
            set
            {
                questMarried = value;
                OnPropertyChanged();
            }
        }

        public string QuestAppearanceBody
        {
            get { return questAppearanceBody; }
            set
            {
                questAppearanceBody = value;
                OnPropertyChanged();
            }
        }

        public string QuestNationality
        {
            get { return questNationality; }
            set
            {
                questNationality = value;
                OnPropertyChanged();
            }
        }

        public string QuestTatarLanguageSkill
        {
            get { return questTatarLanguageSkill; }
            set
            {
                questTatarLanguageSkill = value;
                OnPropertyChanged();
            }
        }

        public string QuestBusiness
        {
            get { return questBusiness; }
            set
            {
                questBusiness = value;
                OnPropertyChanged();
            }
        }

        public string QuestFinancialStatus
        {
            get { return questFinancialStatus; }
            set
            {
                questFinancialStatus = value;
                OnPropertyChanged();
            }
        }

        public string QuestProfStatus
        {
            get { return questProfStatus; }
            set
            {
                questProfStatus = value;
                OnPropertyChanged();
            }
        }

        public string QuestHouseType
        {
            get { return questHouseType; }
            set
            {
                questHouseType = value;
                OnPropertyChanged();
            }
        }

        public string QuestTransport
        {
            get { return questTransport; }
            set
            {
                questTransport = value;
                OnPropertyChanged();
            }
        }

        public string QuestCottage
        {
            get { return questCottage; }
            set
            {
                questCottage = value;
                OnPropertyChanged();
            }
        }

        public string QuestSexExperience
        {
            get { return questSexExperience; }
            set
            {
                questSexExperience = value;
                OnPropertyChanged();
            }
        }

        public string QuestTraveling
        {
            get { return questTraveling; }
            set
            {
                questTraveling = value;
                OnPropertyChanged();
            }
        }

        public string QuestImigration
        {
            get { return questImigration; }
            set
            {
                questImigration = value;
                OnPropertyChanged();
            }
        }

        public string QuestMeetingFor
        {
            get { return questMeetingFor; }
            set
            {
                questMeetingFor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so setters pass no
        /// argument. Any exception thrown by a subscriber is caught and dropped here, and the
        /// setter that raised the event still completes.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception ex)
            {
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// QuestPlace is an auto-property, so assigning it raises no change notification, and
        /// SetProperty and GetProperty do not handle it.
        /// </summary>
        public string QuestPlace { get; set; }

        public string QuestReligion
        {
            get { return questReligion; }
            set
            {
                questReligion = value;
                OnPropertyChanged();
            }
        }

        public string QuestReligionRelation
        {
            get { return questReligionRelation; }
            set
            {
                questReligionRelation = value;
                OnPropertyChanged();
            }
        }

        public string QuestSmoke
        {
            get { return questSmoke; }
            set
            {
                questSmoke = value;
                OnPropertyChanged();
            }
        }

        public string QuestWeight
        {
            get { return questWeight; }
            set
            {
                questWeight = value;
                OnPropertyChanged();
            }
        }

        public double Range { get; set; }

        public int RegionId { get; set; }

        public string QuestLanguages
        {
            get { return questLanguages; }
            set
            {
                questLanguages = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Names shorter than 9 characters are returned whole, and longer ones are cut to their
        /// first 8. For example, "Konstantin" becomes "Konstant".
        /// </summary>
        public string ShortName
        {
            get
            {
                if (Name.Length < 9) { return Name; }
                else { return Name.Substring(0, 8); }
            }
        }


        /// <summary>
        /// Short names reuse NameWithAge. Long names are cut to 8 characters and always get the age
        /// suffix, so Age 0 yields "Konstant, 0" where NameWithAge would omit it.
        /// </summary>
        public string ShortNameWithAge
        {
            get
            {
                if (Name.Length < 9) { return NameWithAge; }
                return $"{Name.Substring(0, 8)}, {Age}";
            }
        }

        /// <summary>
        /// Built from Image on first read and cached in _uri, so every later read returns that same
        /// object. Image must be set before the first read, because new Uri rejects a null string.
        /// Assigning through the setter replaces the cache.
        /// </summary>
        public Uri Uri
        {
            get
            {
               
                if(_uri==null)   _uri=new Uri(Image);
                return _uri;
            }
            set { _uri = value; }
        }
        /// <summary>
        /// Backing fields for the notifying properties. Each is written only through its property
        /// setter in this class.
        /// </summary>
        private string questLifePriority;
        private string questAboutme;
        private DateTime dateBirth;

        /// <summary>
        /// Returns null for a missing token or one whose text is empty; otherwise returns the
        /// token's string value. A numeric token such as 170 comes back as "170".
        /// </summary>
        public string GetAnswer(JToken o)
        {
            if (o == null || o.ToString().Length == 0) return null;
            return (string)o;
        }
        private string questTatarLanguageSkill;
        private string questBusiness;
        private string questFinancialStatus;
        private string questProfStatus;
        private string questHouseType;
        private string questTransport;
        private string questCottage;
        private string questSexExperience;
        private string questTraveling;
        private string questImigration;
        private string questMeetingFor;
        private string questAppearanceBody;
        private string questMarried;
        private string questHeight;
        private string questEducation;
        private string questChilds;
        private string questAlcohol;
        private string questAppearanceEyeColor;
        private string questAppearanceHairColor;
        private string partnerHeightFrom;
        private string partnerHeightTo;
        private string partnerAgeFrom;
        private string partnerAgeTo;
        private string partnerLookingFor;
        private string questReligion;
        private string questReligionRelation;
        private string questSmoke;
        private string questWeight;
        private string questLanguages;

        /// <summary>
        /// Assigns one answer property by its name, going through the property setter so
        /// PropertyChanged is raised. The 24 names handled here match those in GetProperty.
        /// QuestPlace, QuestAboutme, QuestWeight, QuestLifePriority and the Partner properties
        /// cannot be set this way.
        /// </summary>
        public void SetProperty(string name, string value)
        {
           

            switch (name)
            {
                case "QuestAlcohol":QuestAlcohol = value;
                    break;
                case "QuestAppearanceBody":QuestAppearanceBody = value;
                    break;
                case "QuestAppearanceEyeColor":QuestAppearanceEyeColor = value;
                    break;
                case "QuestAppearanceHairColor":QuestAppearanceHairColor = value;
                    break;
                case "QuestBusiness":QuestBusiness = value;
                    break;
                case "QuestChilds":QuestChilds = value;
                    break;
                case "QuestCottage":QuestCottage = value;
                    break;
                case "QuestEducation":QuestEducation = value;
                    break;
                case "QuestFinancialStatus":QuestFinancialStatus = value;
                    break;
                case "QuestHeight":QuestHeight = value;
                    break;
                case "QuestHouseType":QuestHouseType = value;
                    break;
                    case "QuestImigration":QuestImigration = value;
                    break;
                case "QuestLanguages":QuestLanguages = value;
                    break;
                case "QuestMarried":QuestMarried = value;
                    break;
                case "QuestMeetingFor":QuestMeetingFor = value;
                    break;
                case "QuestNationality":QuestNationality = value;
                    break;
                case "QuestProfStatus":QuestProfStatus = value;
                    break;
                case "QuestReligion":QuestReligion = value;
                    break;
                case "QuestReligionRelation":QuestReligionRelation = value;
                    break;
                // The constructor never reads QuestSexExperience from JSON, so this case and the
                // property setter are the only ways it gets a value.
                case "QuestSexExperience":QuestSexExperience = value;
                    break;
                case "QuestSmoke":QuestSmoke = value;
                    break;
                case "QuestTatarLanguageSkill":QuestTatarLanguageSkill = value;
                    break;
                case "QuestTransport":QuestTransport = value;
                    break;
                case "QuestTraveling":QuestTraveling = value;
                    break;
                // An unmatched name changes no property and raises no notification.
                default:
                    return;
            }

        }

        /// <summary>
        /// Reads the same 24 answers by name. An unknown name returns "", while a known but
        /// unanswered question returns null, so callers can tell the two cases apart.
        /// </summary>
        public string GetProperty(string name)
        {
            switch (name)
            {
                case "QuestAlcohol":return QuestAlcohol;
                case "QuestAppearanceBody":return QuestAppearanceBody;
                case "QuestAppearanceEyeColor":return QuestAppearanceEyeColor;
                case "QuestAppearanceHairColor":return QuestAppearanceHairColor;
                case "QuestBusiness":return QuestBusiness;
                case "QuestChilds":return QuestChilds;
                case "QuestCottage":return QuestCottage;
                case "QuestEducation":return QuestEducation;
                case "QuestFinancialStatus":return QuestFinancialStatus;
                case "QuestHeight":return QuestHeight;
                case "QuestHouseType":return QuestHouseType;
                case "QuestImigration":return QuestImigration;
                case "QuestLanguages":return QuestLanguages;
                case "QuestMarried":return QuestMarried;
                case "QuestMeetingFor":return QuestMeetingFor;
                case "QuestNationality":return QuestNationality;
                case "QuestProfStatus":return QuestProfStatus;
                case "QuestReligion":return QuestReligion;
                case "QuestReligionRelation":return QuestReligionRelation;
                case "QuestSexExperience":return QuestSexExperience;
                case "QuestSmoke":return QuestSmoke;
                case "QuestTatarLanguageSkill":return QuestTatarLanguageSkill;
                case "QuestTransport":return QuestTransport;
                case "QuestTraveling":return QuestTraveling;

                default:
                    return "";                   
            }

        }
    }
}

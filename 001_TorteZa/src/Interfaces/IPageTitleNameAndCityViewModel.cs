using System;

namespace TorteZa.Interfaces
{
    interface IPageTitleNameAndCityViewModel
    {
        // Город
        string TitleCity { get; }
        // Имя и возраст
        string TitleName { get; }
        // Онлайн или последний онлайн
        bool IsOnline { get; }

        /// <summary>
        /// Raised so that title views reread TitleCity, TitleName and IsOnline together.
        /// </summary>
        event EventHandler TitleChanged;
    }
}

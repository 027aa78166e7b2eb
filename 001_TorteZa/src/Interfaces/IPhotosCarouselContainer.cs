using System.Collections.Generic;
using TorteZa.Models.ElraTor;

namespace TorteZa.Interfaces
{
    interface IPhotosCarouselContainer
    {
        List<Photo> Photos { get; set; }  // Фотки
        /// <summary>
        /// The number, count and id are strings so they can be bound straight to labels.
        /// </summary>
        string PhotoNumber { get; set; } // Номер текущей фотки
        string CurrentCommentCount { get; set; } // Количество комментов для текущей фотки
        string CurrentPhotoId { get; set; } // Идентификатор текущей фотки
        bool IsShowButtons { get; set; } // Отображать ли кнопки лайков и комментариев 

        // Условия запуска получения фоточек и обновление карусели
        bool CanRunPhotos { get; }

        /// <summary>
        /// Check CanRunPhotos first, because this call both fetches the photos and refreshes the
        /// carousel.
        /// </summary>
        void RunPhotos();                // Запуск получения фоточек и обновление карусели
    }
}

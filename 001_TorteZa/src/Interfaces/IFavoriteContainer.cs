using Xamarin.Forms;

namespace TorteZa.Interfaces
{
    /// <summary>
    /// Интерфейс контейнера с данными об избранных и заблокированных пользователях
    /// Реализован в UserViewModel и EditImageViewModel
    /// </summary>
    interface IFavoriteContainer
    {
        // В избранном или нет пользователь. Устанавливается из switch вьюхи
        bool IsFavorite { get; set; }
        // Заблокирован ли пользователь. Устанавливается из switch вьюхи
        bool IsBanned { get; set; }

        // Команда запуска добавления в избранное
        Command FavoriteCommand { get; set; }
        // Команда запуска бана
        Command BanCommand { get; set; }

        // Запуск добавления/удаления из избранных
        void RunAddRemoveFavorites();
        // Запуск добавления/удаления из черного списка
        void RunAddRemoveBlackList();
    }
}

using System.IO;
using XLabs.Platform.Services.Media;

namespace TorteZa.Interfaces
{
    /// <summary>
    /// Позволяет Android-специфический код IAP вызвать методы кода, реализованного общим IAP-кодом
    /// </summary>
    public interface IPlatformDependentServices
    {
        /// <summary>
        /// Lets shared purchase code check whether the app is in the background. Call
        /// markAllUnconsumedAsConsumed at application start so that no earlier transaction stays
        /// open. topupLovePackage returns the user's new balance.
        /// </summary>
        bool isApplicationBroughtToBackground();
        /// <summary>
        /// Помечает все еще не завершенные IAP транзакции потребленными
        /// Нужно выполнять при запуске приложения.
        /// </summary>
        void markAllUnconsumedAsConsumed();
        /// <summary>
        /// Помечает ранее начатую IAP транзакцию (Закрывает поставку продуктов с бесплатными сообщениями)
        /// </summary>
        /// <param name="orderId">Уникальный номер заказа. Возвращается при оплате</param>
        void markAsConsumed(string orderId);
        /// <summary>
        /// Вызывает обработчик IAP транзакции на стороне сервера
        /// Транзакция проверяется и начисляются голоса за расход виртуальных товаров
        /// </summary>
        /// <param name="volume">Пропорционально зачисленная сумма на счет пользователя</param>
        /// <param name="userId">Идентификатор пользователя</param>
        /// <returns>Новый счет пользователя на сайте</returns>
        int topupLovePackage(int volume, int userId);

        // Поворачивает фото, заданное в mf. Возвращает Stream куда сохраняется фото.
        Stream rotate(MediaFile mf);
    }
}

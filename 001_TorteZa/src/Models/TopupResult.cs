using System;

namespace TorteZa.Models
{
    /// <summary>
    /// Информация об успешно совершенной покупке.
    /// В качестве ключей словаря - названия полей класса JSON-транзакции
    /// </summary>
    public struct TopupResult
    {
        // Имя денежного пакета
        public string ProductId;

        // Дата начала транзакции
        public DateTime PurchaseDateTime;

        // Строка дополнительной информации
        public string Extra;

        // Уникальный номер транзакции
        public string OrderId;

        // Строка из сгенерированного в приложении случайного идентификатора сделки на 36 символов
        public string Payload;

        // Токен покупки
        public string PurchaseToken;

        // Ходит ли покупка в зачет Google Play Games или нет (тот, кто с состоянием покупок работает - должен уметь обрабатывать)
        public bool Silent;
    }
}

namespace TorteZa.Interfaces
{
    // Данные модели, предоставляющей "бесконечные" данных для эндлесс листа
    public interface IEndlessDataProvider
    {
        // Запускает подгрузку страниц
        void RunSearchResultMore();  // Запуск получения данных     
    }
}

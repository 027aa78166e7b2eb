namespace TorteZa.Interfaces
{
    // Описывает контейнер, который содержит признак показа страницы (PageIsShown)
    interface IPageIsShownContainer
    {
        // Признак показывания. Используется для исключения ложных срабатываний триггеров с Message Center
        bool PageIsShown { get; set; }
    }
}

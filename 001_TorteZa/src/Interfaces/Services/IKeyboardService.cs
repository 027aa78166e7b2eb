namespace TorteZa.Interfaces.Services
{
    // Сервис работы с параметрами клавиатуры
    public interface IKeyboardService
    {
        /// <summary>
        /// Use SetAdjustPan for multiline text boxes and SetAdjustResize for single-line ones, as
        /// their own comments describe.
        /// </summary>
        void SetAdjustPan();     // Включает AdjustPan. (Поднятие контентной области на высоту клавиатуры - для многострочных текстбоксов)
        void SetAdjustResize();  // Включает AdjustResize. (Поднятие всего контента на высоту клавиатуры, но не более, чем на высоту тулбара)
    }                        //                         (для одной строки текстбоксов).
}

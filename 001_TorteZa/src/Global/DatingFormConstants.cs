/*
 * Holds two dozen lists of Russian answer texts, each a separate static list that a picker can
 * show. Because the stored value is the text itself, rewording an entry changes what the server
 * receives for any new answer.
 */
using System.Collections.Generic;

namespace TorteZa.Global
{
    /// <summary>
    /// Answer choices of the questionnaire (DateForm2, DateForm3). The chosen text itself is what
    /// the user's Quest* field holds and what SaveDateForm2/3 send to the server.
    /// </summary>
    public static class DatingFormConstants
    {
        /// <summary>
        /// Pairs with NationalityWoman: the same five choices in the same order, worded for a man,
        /// with "Другая" identical in both lists.
        /// </summary>
        public static List<string> NationalityMan = new List<string> { "Татарин", "Русский", "Башкир", "Чуваш", "Другая" };
        public static List<string> NationalityWoman = new List<string> { "Татарка", "Русская", "Башкирка", "Чувашка", "Другая" };
        public static List<string> AppearanceBody = new List<string> { "Худощавое", "Обычное", "Спортивное", "Полное" };
        /// <summary>
        /// One list serves both genders, with "(ка)" marking the feminine form inside an entry
        /// instead of a second list.
        /// </summary>
        public static List<string> HairColor = new List<string> { "Блондин(ка)", "Русые", "Шатен(ка)", "Брюнет(ка)", "Рыжие" };
        public static List<string> EyeColor = new List<string> { "Карие", "Голубые", "Серые", "Зелёные" };
        public static List<string> Religion = new List<string> { "Ислам", "Православие", "Другая", "Атеизм" };
        public static List<string> ReligionRelation = new List<string> { "Соблюдаю все обряды", "Верю, но не соблюдаю", "Безразлично" };
        public static List<string> Education = new List<string> { "Среднее", "Среднее специальное", "Неоконченное высшее", "Высшее" };
        /// <summary>
        /// Combinations such as "Русский, татарский" are single entries, so one chosen answer names
        /// two languages.
        /// </summary>
        public static List<string> Languages = new List<string> { "Русский", "Татарский", "Русский, татарский", "Русский, английский" };
        public static List<string> TatarLanguageSkill = new List<string> { "Свободно", "Понимаю", "Немного", "Не знаю" };
        public static List<string> Business = new List<string> { "Студент(ка)", "Рабочий", "Служащий", "Предприниматель", "Другое" };
        public static List<string> FinancialStatus = new List<string> { "Низкое", "Среднее", "Выше среднего", "Высокое" };
        public static List<string> ProfStatus = new List<string> { "Учусь", "Работаю", "Руководитель", "Не работаю" };
        public static List<string> Married = new List<string> { "Не состою", "Состою", "В разводе" };
        public static List<string> Childs = new List<string> { "Нет", "Есть, живут со мной", "Есть, живут отдельно" };
        public static List<string> HouseType = new List<string> { "С родителями", "Своя квартира", "Снимаю", "Свой дом" };
        /// <summary>
        /// Transport and Cottage are two-choice lists with "Нет" first, so each answer is a plain
        /// no or yes.
        /// </summary>
        public static List<string> Transport = new List<string> { "Нет", "Свой автомобиль" };
        public static List<string> Cottage = new List<string> { "Нет", "Есть" };
        public static List<string> SexExperience = new List<string> { "Нет", "Небольшой", "Есть" };
        public static List<string> Smoke = new List<string> { "Не курю", "Курю", "Курю иногда", "Бросаю" };
        public static List<string> Alchohol = new List<string> { "Не пью", "Пью редко", "Пью в компании" };
        public static List<string> Traveling = new List<string> { "Не люблю", "Иногда", "Люблю путешествовать" };
        /// <summary>
        /// "Готов(а)" uses the same in-word gender marking as HairColor, so both genders share one
        /// list.
        /// </summary>
        public static List<string> Imigration = new List<string> { "Не готов(а)", "Готов(а) к переезду", "Возможно" };
        public static List<string> MeetingFor = new List<string> { "Серьезные отношения", "Дружба и общение", "Брак", "Флирт" };
    }
}

using TorteZa.Models;

namespace TorteZa.Interfaces
{
    /// <summary>
    /// The user to whom the reply to an invitation will be sent.
    /// </summary>
    interface IDateFormContainer    // Интерфейс контейнера формы ответа на приглашение (кому отвечать)
    {
        UserV1 User { get; set; }
    }
}

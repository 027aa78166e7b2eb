namespace TorteZa.Interfaces
{
    // Interface for views with possible notification error
    interface INotificationError
    {
        string NotificationError { get; set; }
        /// <summary>
        /// This has no setter, so the implementer derives it instead of having it assigned.
        /// </summary>
        bool IsShowNotificationError { get; }
    }
}

/*
 * Exposes a read-only Title string that implementers supply and callers cannot set.
 */
namespace TorteZa.Interfaces
{
    interface ITitle
    {
        string Title { get; }
    }
}

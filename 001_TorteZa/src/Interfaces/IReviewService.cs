/*
 * Declares a single parameterless Review call that returns nothing.
 */
namespace TorteZa.Interfaces
{
    public interface IReviewService
    {
        void Review();
    }
}

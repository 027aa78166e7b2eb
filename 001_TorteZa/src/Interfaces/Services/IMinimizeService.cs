/*
 * Declares one parameterless Minimize call with no result to check.
 */
namespace TorteZa.Interfaces.Services
{
    public interface IMinimizeService
    {
        void Minimize();
    }
}

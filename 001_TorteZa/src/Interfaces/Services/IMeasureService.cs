/*
 * Measure returns void, so the control's settable CountedWidth and CountedHeight are the way to
 * report its size.
 */
namespace TorteZa.Interfaces.Services
{
    public interface IMeasureService
    {
        void Measure(IMeasureCountable control);
    }
}

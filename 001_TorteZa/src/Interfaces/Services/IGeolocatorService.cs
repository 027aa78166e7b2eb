using Plugin.Geolocator.Abstractions;

namespace TorteZa.Interfaces.Services
{
    // Интерфейс получения геоданных
    public interface IGeolocatorService
    {
        // Получить экземпляр интерфейса
        IGeolocator GetLocator();
    }
}

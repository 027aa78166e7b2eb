using System.Threading.Tasks;

namespace TorteZa.Interfaces.Services
{
    // Интерфейс для работы с разрешениями в Android 6.0+ 
    public interface IPermissionService
    {        
        /// <summary>
        /// Получение разрешения для камеры
        /// </summary>
        /// <returns>Если result == true, то Permission Camera получено</returns>
        Task<bool> GetCameraPermission();
    }
}

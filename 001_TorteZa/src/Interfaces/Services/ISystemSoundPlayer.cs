namespace TorteZa.Interfaces.Services
{
    // Проигрыватель системных звуков
    public interface ISystemSoundPlayer
    {
        // Проигрывает звук
        void PlaySound();
    }
}

/*
 * Declares playing a sound file by name or a dedicated error sound.
 */
namespace MobileInventory.Services
{
    public interface IPlaySound
    {
        void PlaySoundFile(string fileName);
        void PlayErrorSound();
    }
}

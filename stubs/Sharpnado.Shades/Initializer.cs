// Stand-in for Sharpnado.Shades: there are no shadows to draw on this machine.
namespace Sharpnado.Shades
{
    public static class Initializer
    {
        public static void Initialize(bool loggerEnable, bool debugLogEnable = false) { }
    }
}

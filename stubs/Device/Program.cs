// The phone: starts the app on the headless platform.
namespace MobileInventory.Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Platform.Init();
            return 0;
        }
    }
}

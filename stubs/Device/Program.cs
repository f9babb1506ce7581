// The phone: starts the app on the headless platform, then carries out typed commands, one a line
// (see README), and prints what the screen shows after each.
using System;

namespace MobileInventory.Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Platform.Init();
            var phone = Phone.Start();
            Console.Write(phone.Show());
            string line;
            while (!Platform.Loop.QuitRequested && (line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                    break;
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                try
                {
                    Console.Write(phone.Execute(line));
                }
                catch (Exception error)
                {
                    var cause = (error as System.Reflection.TargetInvocationException)?.InnerException ?? error;
                    Console.WriteLine("! " + (Environment.GetEnvironmentVariable("DEVICE_TRACE") == null ? cause.Message : cause.ToString()));
                }
            }
            return 0;
        }
    }
}

// Opens the app in the phone stand-in (PhoneHost.cs) and writes which page opened.
using System;
using System.Threading;

namespace Phone
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var phone = PhoneHost.Start();
            for (int i = 0; i < 100 && phone.Showing == null; i++)
                Thread.Sleep(100);
            Console.WriteLine("Opened: " + (phone.Showing?.GetType().Name ?? "nothing"));
            // Lets the opened page's first requests (Admin's role menu) answer before the phone closes.
            Thread.Sleep(2000);
        }
    }
}

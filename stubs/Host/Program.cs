// The start: creates the real App the way MainActivity does, prints the route and page shown,
// then keeps the app's timers running until stopped (Ctrl+C) or the app asks to close.
using System;
using System.Threading;

namespace Lorveza.Com.THS.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HeadlessHost.Start();
            Console.WriteLine($"[start] {HeadlessHost.CurrentPage?.GetType().Name}");
            while (!HeadlessHost.ExitRequested)
                Thread.Sleep(500);
        }
    }
}

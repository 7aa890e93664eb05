// Stand-in for starting the app on an Android phone: `dotnet run --project stubs/Device -- BASE_URL`, then one
// command a line on standard input (tap TEXT, back, menu, refresh, scroll, swipe, pinch SCALE, wait SECONDS, quit).
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace NewsDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var phone = Phone.Start(args.Length > 0 ? args[0] : Quaveno.ApiConstants.BASE_URL, Console.Out);
            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    commands.Add(line);
                }
                commands.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            phone.Loop.RunUntilIdle();
            Console.Write(phone.Screen());
            while (!phone.Closed)
            {
                phone.Loop.RunFor(TimeSpan.FromMilliseconds(20));
                string command;
                if (commands.TryTake(out command))
                {
                    if (command.Trim().Length == 0)
                    {
                        continue;
                    }
                    Console.WriteLine("> " + command);
                    phone.Run(command);
                    Console.Write(phone.Screen());
                }
                else if (commands.IsCompleted)
                {
                    phone.Close();
                }
            }
            return 0;
        }
    }
}

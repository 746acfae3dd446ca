// The phone (stand-in for an Android device): `dotnet run --project stubs/Phone -- [--data DIR]`,
// then one command a line on stdin; the screen is printed after each.
using System;
using System.IO;

namespace Ixdavo.Phone
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ixdavo-phone");
            for (var i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--data") dataDir = Path.GetFullPath(args[i + 1]);
            Directory.CreateDirectory(dataDir);

            var phone = new PhoneSession(dataDir);
            Console.Write(phone.Start());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Console.WriteLine("> " + line);
                Console.Write(phone.Run(line));
            }
            Environment.Exit(0);
        }
    }
}

// Starts the power strip stand-in (see Strip.cs):
//   PowerStrip <port> <username> <password> <model> <name>=on|off ...
// Typed lines: "on N" and "off N" switch outlet N at the strip; any other line is sent to the driver as it is.
using System;
using System.Linq;
using System.Threading;

namespace PowerStrip
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var outlets = args.Skip(4).Select(a => a.Split('=')).ToArray();
            var strip = new Strip(int.Parse(args[0]), args[1], args[2], args[3], outlets.Select(o => o[0]).ToArray(), outlets.Select(o => o[1] == "on").ToArray());
            Console.WriteLine($"Power strip {strip.Model} listening on 127.0.0.1:{strip.Port}");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ');
                int outlet;
                if (words.Length == 2 && (words[0] == "on" || words[0] == "off") && int.TryParse(words[1], out outlet) && outlet >= 1 && outlet <= strip.Names.Length)
                    strip.Switch(outlet, words[0].ToUpper());
                else
                    strip.Send(line);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

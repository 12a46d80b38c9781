// Program: the host example, a short console host that does the engine host's part and no more.
// It builds the demo scene of one player (Player), runs about 60 frames a second, turns typed lines
// into key presses and controller actions, and prints what changed (label, room text, networked
// objects, lines, layers, brushes, delete gauge). Two of them against one server are two players.
//   dotnet run --project example -- HOST PORT ROOM [MIC.wav] [OUT.wav]
// On "quit" or the end of input it writes what it played to OUT.wav and exits.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 3 || args.Length > 5 || !int.TryParse(args[1], out port)) {
                Console.Error.WriteLine("usage: Example HOST PORT ROOM [MIC.wav] [OUT.wav]");
                return 2;
            }
            Console.OutputEncoding = Encoding.UTF8;
            Player player = new Player(args[0], port, args[2], args.Length > 3 ? args[3] : null, args.Length > 4 ? args[4] : null);

            // Typed lines are read on their own thread and applied on the frame thread; null ends.
            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() => {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.Add(null);
            }) { IsBackground = true };
            reader.Start();

            Stopwatch clock = Stopwatch.StartNew();
            int printed = 0;
            for (long frame = 1; ; ++frame) {
                string line;
                while (lines.TryTake(out line)) {
                    if (line == null || line.Trim() == "quit") {
                        UnityEngine.AudioSource.WriteOutput();
                        return 0;
                    }
                    player.Command(line);
                }
                player.Frame();
                var output = player.Output;
                for (; printed < output.Count; ++printed) Console.WriteLine(output[printed]);
                int wait = (int)(frame * 1000 / 60 - clock.ElapsedMilliseconds);
                if (wait > 0) Thread.Sleep(wait);
            }
        }
    }
}

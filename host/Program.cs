// The program's entry: 50 frames a second of wall-clock time, one typed line a frame from
// standard input; end of input quits, as closing the app does.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

public static class Program
{
    public static void Main()
    {
        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        bool ended = false;
        // ReadLine blocks, so input is read on a background thread that lets frames keep ticking;
        // being a background thread, it does not keep the process alive after the loop ends.
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Enqueue(line);
            }
            Volatile.Write(ref ended, true);
        }) { IsBackground = true };
        reader.Start();

        Host host = new Host();
        Stopwatch clock = Stopwatch.StartNew();
        for (long frame = 1; !host.quit; frame++)
        {
            // While the host asks to wait, typed lines stay queued and each of those frames gets
            // no line.
            if (host.waitFrames > 0)
            {
                host.waitFrames--;
                host.Frame();
            }
            else if (lines.TryDequeue(out string line))
            {
                host.Frame(line);
            }
            else
            {
                // Quit is sent only after input has ended and the queue is empty, so no typed line
                // is lost.
                host.Frame(Volatile.Read(ref ended) && lines.IsEmpty ? "quit" : null);
            }
            // Frame N should end at N*1000/FramesPerSecond ms; at 50 fps, frame 50 is due at 1000
            // ms, so at 980 ms it sleeps 20 ms, and when behind it runs on without sleeping.
            int ahead = (int)(frame * 1000 / Host.FramesPerSecond - clock.ElapsedMilliseconds);
            if (ahead > 0)
            {
                Thread.Sleep(ahead);
            }
        }
    }
}

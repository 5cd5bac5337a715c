// Stand-in for the desktop host's end of the input pipe: serves one bridge, shows what it sends
// and echoes it back.
using System;
using System.IO;
using System.IO.Pipes;

internal static class PipeHost
{
    private static int Main(string[] args)
    {
        Guid id = args.Length > 0 ? Guid.ParseExact(args[0], "N") : Guid.NewGuid();
        Console.WriteLine(id.ToString("N"));

        using (NamedPipeServerStream pipe = new NamedPipeServerStream(
            "faberdesk-input-" + id.ToString("N"),
            PipeDirection.InOut))
        {
            pipe.WaitForConnection();
            Stream stdout = Console.OpenStandardOutput();
            byte[] buffer = new byte[4096];
            int count;
            try
            {
                while ((count = pipe.Read(buffer, 0, buffer.Length)) > 0)
                {
                    stdout.Write(buffer, 0, count);
                    stdout.Flush();
                    pipe.Write(buffer, 0, count);
                    pipe.Flush();
                }
            }
            catch (IOException)
            {
            }
        }
        return 0;
    }
}

/*
 * Relays bytes both ways between this process's standard streams and a named pipe whose name is
 * built from one GUID argument. A background thread copies pipe data to stdout while the main
 * thread copies stdin into the pipe.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

internal static class Bridge
{
    private static int Main(string[] args)
    {
        Guid id;
        // The "N" format accepts only 32 hex digits without hyphens.
        if (args.Length != 1 || !Guid.TryParseExact(args[0], "N", out id))
        {
            Console.Error.WriteLine("Invalid FaberDesk input pipe ID.");
            return 1;
        }

        try
        {
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(
                ".",
                "faberdesk-input-" + id.ToString("N"),
                PipeDirection.InOut,
                // Windows runs calls on a synchronous pipe handle one at a time, so a write would
                // wait behind the reader thread's pending read.
                PipeOptions.Asynchronous))
            {
                // Waits up to 150000 ms; a timeout throws and exits with code 1.
                pipe.Connect(150000);

                new Thread(delegate ()
                {
                    try
                    {
                        Stream stdout = Console.OpenStandardOutput();
                        byte[] buffer = new byte[4096];
                        int count;
                        while ((count = pipe.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            stdout.Write(buffer, 0, count);
                            // Flushing each chunk passes replies on without waiting for a full
                            // buffer.
                            stdout.Flush();
                        }
                    }
                    catch (IOException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    finally
                    {
                        // Ends the whole process with code 0 once the pipe closes or fails, even
                        // while the main thread is blocked on stdin.
                        Environment.Exit(0);
                    }
                }) { IsBackground = true }.Start();

                Stream stdin = Console.OpenStandardInput();
                byte[] inputBuffer = new byte[4096];
                int inputCount;
                // A zero-byte read marks the end of stdin.
                while ((inputCount = stdin.Read(inputBuffer, 0, inputBuffer.Length)) > 0)
                {
                    pipe.Write(inputBuffer, 0, inputCount);
                    pipe.Flush();
                }
            }
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.GetType().Name + ": " + ex.Message);
            return 1;
        }
    }
}

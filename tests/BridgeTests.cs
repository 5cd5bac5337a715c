/*
 * Tests run the bridge as a child dotnet process, with the test acting as the named-pipe server it
 * connects to, and check relaying, shutdown and ID validation. Connect creates the server before
 * starting the bridge, then waits for the connection; every wait is bounded to five seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

public class BridgeTests
{
    // Main ends with Environment.Exit, so the bridge runs as its own process.
    private static Process Start(params string[] args)
    {
        string bridge = Path.Combine(AppContext.BaseDirectory, "Bridge.dll");
        // The dll path goes first, so the test's arguments follow it as the bridge's own.
        return Process.Start(new ProcessStartInfo("dotnet", args.Prepend(bridge))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        });
    }

    // Plays the desktop host's part: the server end of the pipe, with one bridge connected.
    private static Process Connect(out NamedPipeServerStream server)
    {
        string id = Guid.NewGuid().ToString("N");
        // The server must exist before the bridge starts, or the bridge would have nothing to
        // connect to.
        server = new NamedPipeServerStream("faberdesk-input-" + id);
        Process bridge = Start(id);
        Assert.True(server.WaitForConnectionAsync().Wait(5000));
        return bridge;
    }

    private static T Await<T>(Task<T> task)
    {
        Assert.True(task.Wait(5000));
        return task.Result;
    }

    private static void AssertExit(Process bridge, int code)
    {
        Assert.True(bridge.WaitForExit(5000));
        Assert.Equal(code, bridge.ExitCode);
    }

    [Fact]
    public void RelaysBothWaysAndExitsWhenServerCloses()
    {
        NamedPipeServerStream server;
        Process bridge = Connect(out server);
        bridge.StandardInput.WriteLine("ping");
        Assert.Equal("ping", Await(new StreamReader(server).ReadLineAsync()));
        // The trailing newline lets ReadLineAsync on the bridge's output return "pong".
        server.Write("pong\n"u8);
        Assert.Equal("pong", Await(bridge.StandardOutput.ReadLineAsync()));
        server.Dispose();
        AssertExit(bridge, 0);
    }

    [Fact]
    public void ClosingInputEndsPipeAndExits()
    {
        NamedPipeServerStream server;
        Process bridge = Connect(out server);
        bridge.StandardInput.Close();
        // A read returning 0 bytes means end of stream: closing the bridge's input made it close
        // its pipe end.
        Assert.Equal(0, Await(server.ReadAsync(new byte[1], 0, 1)));
        AssertExit(bridge, 0);
    }

    /// <summary>
    /// Cases: no ID, two IDs, a non-hex character, and the dashed format instead of 32 bare digits.
    /// </summary>
    [Theory]
    [InlineData()]
    [InlineData("0123456789abcdef0123456789abcdef", "0123456789abcdef0123456789abcdef")]
    [InlineData("0123456789abcdef0123456789abcdeg")]
    [InlineData("01234567-89ab-cdef-0123-456789abcdef")]
    public void RejectsBadId(params string[] args)
    {
        Process bridge = Start(args);
        AssertExit(bridge, 1);
        Assert.Contains("input pipe ID.", bridge.StandardError.ReadToEnd());
    }
}

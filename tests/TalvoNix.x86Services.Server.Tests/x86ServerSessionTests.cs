/*
 * Starts the x86Services server process with a unique pipe name and acts as the server end of that
 * pipe. It sends two calls in the session's framing: a static method with its arguments, then a
 * method that throws. The first call also sends a map from this assembly's full name to its file
 * path, because the server runs from another folder; the second call sends no map. Results and
 * thrown exceptions come back the same way. The process is expected to exit within 20 seconds
 * after the pipe is closed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using TalvoNix.x86Services.Common;
using Xunit;

namespace TalvoNix.x86Services.Server.Tests
{
    public class x86ServerSessionTests
    {
        /// <summary>
        /// Target of the first delegate: 6 and 7 give 42.
        /// </summary>
        public static int Multiply(int a, int b)
        {
            return a * b;
        }

        /// <summary>
        /// Always throws, so the result that comes back is the exception.
        /// </summary>
        public static int Fail(string message)
        {
            throw new InvalidOperationException(message);
        }

        // The calling side of the pipe protocol that x86ServerSession reads: a flag and the
        // assembly-path map, the serialized delegate, the serialized arguments; it answers with
        // the length and bytes of the serialized result.
        private static object Call(BinaryWriter writer, BinaryReader reader, Delegate method, object[] arguments, bool sendPaths)
        {
            writer.Write(sendPaths);
            if (sendPaths)
            {
                var paths = new Dictionary<string, string> { { typeof(x86ServerSessionTests).Assembly.FullName, typeof(x86ServerSessionTests).Assembly.Location } };
                byte[] serializedPaths = x86Utility.SerializeObject(paths);
                // Each block is preceded by its length as a four-byte Int32 written by
                // BinaryWriter, the same form the reply's length is read in.
                writer.Write(serializedPaths.Length);
                writer.Write(serializedPaths);
            }

            byte[] serializedDelegate = x86Utility.SerializeObject(method);
            writer.Write(serializedDelegate.Length);
            writer.Write(serializedDelegate);
            byte[] serializedArguments = x86Utility.SerializeObject(arguments);
            writer.Write(serializedArguments.Length);
            writer.Write(serializedArguments);
            writer.Flush();

            // A zero length is read as a null result; any other length is deserialized into either
            // the return value or the thrown exception.
            int length = reader.ReadInt32();
            return length == 0 ? null : x86Utility.DeserializeObject(reader.ReadBytes(length));
        }

        private static Process StartServer(string pipeName)
        {
            string exe = Path.Combine(Path.GetDirectoryName(typeof(x86ServerSession).Assembly.Location), "TalvoNix.x86Services.Server.exe");
            // Under Mono, the exe is run through the mono launcher with its quoted path first and
            // the pipe name after it.
            bool isMono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(isMono ? "mono" : exe, (isMono ? "\"" + exe + "\" " : string.Empty) + pipeName)
            {
                UseShellExecute = false,
                // the server runs from its own folder, where the test assembly is not
                WorkingDirectory = Path.GetTempPath(),
            };
            return Process.Start(info);
        }

        [Fact]
        public void ServerRunsCallsSentOverItsPipeAndReturnsResultsAndExceptions()
        {
            string pipeName = "x86test" + Guid.NewGuid().ToString("N");
            using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut))
            using (Process server = StartServer(pipeName))
            {
                // Blocks until the started server connects to the pipe as its client.
                pipe.WaitForConnection();
                using (var writer = new BinaryWriter(pipe))
                using (var reader = new BinaryReader(pipe))
                {
                    Assert.Equal(42, Call(writer, reader, new Func<int, int, int>(Multiply), new object[] { 6, 7 }, true));

                    // the exception thrown by the call comes back in place of a result
                    var error = Assert.IsType<InvalidOperationException>(Call(writer, reader, new Func<string, int>(Fail), new object[] { "no" }, false));
                    Assert.Equal("no", error.Message);
                }

                // Leaving the using block closes the pipe, after which the server is expected to
                // end within 20 seconds.
                Assert.True(server.WaitForExit(20000));
            }
        }
    }
}

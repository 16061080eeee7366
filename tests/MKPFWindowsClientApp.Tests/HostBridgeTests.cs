/*
 * Runs the built host exe under mono as a child process and exchanges one framed message with it:
 * a 4-byte length in the machine's byte order, then the UTF-8 body. Each test checks that stderr
 * stays empty and that the exit code is 0. The tests cover the existence-detection reply, an empty
 * input that yields no reply, and the key order of a serialized HostResponse.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using ClientHost;
using Xunit;

namespace MKPFWindowsClientApp.Tests
{
    /// <summary>
    /// Runs the built exe as the browser does: one framed message on stdin, one framed reply on stdout.
    /// </summary>
    public class HostBridgeTests
    {
        private static readonly string ExeDir = Path.GetDirectoryName(typeof(HostBridge).Assembly.Location);

        private static byte[] Run(string message)
        {
            var info = new ProcessStartInfo("mono", "\"" + typeof(HostBridge).Assembly.Location + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(info))
            using (var output = new MemoryStream())
            {
                var body = Encoding.UTF8.GetBytes(message);
                var stdin = process.StandardInput.BaseStream;
                // For an empty message neither a length nor a body is written, so the child sees
                // stdin close at once.
                if (body.Length > 0)
                {
                    stdin.Write(BitConverter.GetBytes(body.Length), 0, 4);
                    stdin.Write(body, 0, body.Length);
                }
                stdin.Close();
                // Stdout is read to its end before WaitForExit, so a reply larger than the pipe
                // buffer cannot stall the child. The reply is then checked against the 60-second
                // limit, empty stderr and exit code 0.
                process.StandardOutput.BaseStream.CopyTo(output);
                Assert.True(process.WaitForExit(60000));
                Assert.Equal("", process.StandardError.ReadToEnd());
                Assert.Equal(0, process.ExitCode);
                return output.ToArray();
            }
        }

        [Fact]
        public void ExistenceDetection_RepliesExistsAndWritesNoLog()
        {
            var reply = Run("{\"mode\":\"ExistenceDetection\"}");

            // The body starts after the 4-byte length. Its percent-encoded text is ASCII, so its
            // character count equals the byte count that the prefix must hold.
            var body = Encoding.ASCII.GetString(reply, 4, reply.Length - 4);
            Assert.Equal(body.Length, BitConverter.ToInt32(reply, 0));
            // The reply is a JSON string literal holding the percent-encoded JSON: { becomes %7B,
            // " becomes %22, the comma %2C and the space %20.
            Assert.Equal("\"%7B%22MKPF%22%3A%22exists%22%2C%20%22MA%22%3A%22exists%22%7D\"", body);
            Assert.Equal("{\"MKPF\":\"exists\", \"MA\":\"exists\"}", Uri.UnescapeDataString(body.Trim('"')));
            // The shipped log level is NONE.
            Assert.False(File.Exists(Path.Combine(ExeDir, "MKPFEXE.log")));
        }

        [Fact]
        public void EmptyMessage_ExitsWithoutReply()
        {
            Assert.Empty(Run(""));
        }

        [Fact]
        public void SerializeJson_HostResponse_KeysInReplyOrder()
        {
            // The keys come out in the order sessionId, token, errorMessage, mykeyId, status, and
            // an empty errorMessage is kept as "" rather than dropped.
            var json = HostBridge.SerializeJson(new HostResponse("S1", "T1", "", "K1", "OK"));

            Assert.Equal("{\"sessionId\":\"S1\",\"token\":\"T1\",\"errorMessage\":\"\",\"mykeyId\":\"K1\",\"status\":\"OK\"}", json);
        }
    }
}

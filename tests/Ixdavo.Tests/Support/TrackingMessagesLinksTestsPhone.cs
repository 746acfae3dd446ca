/*
 * Runs a phone process whose input is fed one step at a time, while its output is read through
 * events into a shared buffer. An Action step is sent as a "wait" command, and the test then
 * blocks until the phone has echoed that many waits, so the action runs while the phone sits at
 * that point. Literal "wait" steps are counted as well, so the count keeps matching the echoes.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Ixdavo.Tests.Support
{
    /// <summary>Runs the phone like PhoneProcess.Run, where a step may also be an Action: the test
    /// runs it once the phone has done the commands before it (while the phone waits).</summary>
    public static class TrackingMessagesLinksTestsPhone
    {
        public static string Run(ServerProcess server, string dataDir, params object[] steps)
        {
            using var process = PhoneProcess.Start(server, dataDir);
            var output = new StringBuilder();
            process.OutputDataReceived += (s, e) => { lock (output) output.Append(e.Data).Append('\n'); };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            var waits = 0;
            foreach (var step in steps.Append("quit"))
            {
                if (step is Action action)
                {
                    process.StandardInput.WriteLine("wait");
                    var echoed = ++waits;
                    // Counts whole lines that read "> wait"; the timeout is 120 seconds, given in
                    // milliseconds.
                    if (!SpinWait.SpinUntil(() => { lock (output) return Regex.Matches(output.ToString(), "^> wait$", RegexOptions.Multiline).Count >= echoed; }, 120000))
                        throw new TimeoutException("phone did not reach the step:\n" + output);
                    action();
                    continue;
                }
                // Any step that is not an Action must be a string, or the cast throws.
                if ((string)step == "wait") waits++;
                process.StandardInput.WriteLine((string)step);
            }
            process.StandardInput.Close();
            if (!process.WaitForExit(180000)) { process.Kill(true); throw new TimeoutException("phone did not quit:\n" + output); }
            // The overload with no timeout also waits for the redirected output events to finish,
            // so the buffer is complete before it is read.
            process.WaitForExit();
            lock (output) return output.ToString();
        }
    }
}

/*
 * Runs a text command through the Windows command interpreter in a hidden window and returns what
 * it printed. The process is started with its standard pipes redirected, standard output is read
 * to the end while standard error is collected in parallel, and then the method waits for the
 * process to exit. Any failure while starting, reading or waiting is traced together with the
 * command text and yields the default-constructed result. The Process object is disposed by the
 * using block on every return path.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCCommandHelper : IVCCommandHelper
    {
        /// <summary>
        /// The result text is standard output followed by standard error, not interleaved; for
        /// example, a command printing "a" to output and "b" to error gives "ab".
        /// </summary>
        public IVCResult<string> ExecuteShellCommand(string cmdArgument)
        {
            var res = new VCResult<string>();

            using (System.Diagnostics.Process process = new System.Diagnostics.Process())
            {
                process.StartInfo.FileName = "cmd.exe";
                // "/C" makes cmd.exe run the command and then exit; cmdArgument is appended
                // unchanged, so "dir" becomes "/C dir" and any quoting must already be in
                // cmdArgument.
                process.StartInfo.Arguments = "/C " + cmdArgument;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                // Redirecting the pipes requires UseShellExecute to be false.
                process.StartInfo.UseShellExecute = false;

                // SystemException must stay the last catch, since the other three exception types
                // derive from it and C# rejects a catch placed after a more general one.
                try
                {
                    process.Start();
                }
                /* Exception can be thrown. Behaviour proven by developers. */
                catch (ObjectDisposedException exc)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Error while executing command: \"{0}\" Error: \"{1}\"", cmdArgument, exc.Message);
                    return res;
                }
                /* Exception can be thrown. Behaviour proven by developers. */
                catch (InvalidOperationException exc)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Error while executing command: \"{0}\" Error: \"{1}\"", cmdArgument, exc.Message);
                    return res;
                }
                /* Exception can be thrown. Behaviour proven by developers. */
                catch (Win32Exception exc)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Error while executing command: \"{0}\" Error: \"{1}\"", cmdArgument, exc.Message);
                    return res;
                }
                /* Exception can be thrown. Behaviour proven by developers. */
                catch (System.SystemException exc)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Error while executing command: \"{0}\" Error: \"{1}\"", cmdArgument, exc.Message);
                    return res;
                }

                // output starts empty so the appends below build the combined text in order.
                var output = string.Empty;
                Task<string> errorText = null;

                try
                {
                    // Standard error is drained while the output is read, so a command that fills
                    // the error pipe cannot block this read.
                    errorText = process.StandardError.ReadToEndAsync();
                    output += process.StandardOutput.ReadToEnd();
                }
                /* Exception can be thrown. Behaviour proven by developers. */
                catch (System.InvalidOperationException exc)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Error while reading StandardOutput of: \"{0}\" Error: \"{1}\"", cmdArgument, exc.Message);
                    return res;
                }
                catch (System.OutOfMemoryException exc)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Error while reading StandardOutput of: \"{0}\" Error: \"{1}\"", cmdArgument, exc.Message);
                    return res;
                }
                catch (System.IO.IOException exc)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Error while reading StandardOutput of: \"{0}\" Error: \"{1}\"", cmdArgument, exc.Message);
                    return res;
                }


                try
                {
                    // Blocks until the background read of standard error has finished, then
                    // appends that text after the standard output.
                    output += errorText.GetAwaiter().GetResult();
                }
                /* Exception can be thrown. Behaviour proven by developers. */
                catch (System.InvalidOperationException exc)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Error while reading StandardError of: \"{0}\" Error: \"{1}\"", cmdArgument, exc.Message);
                    return res;
                }
                catch (System.OutOfMemoryException exc)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Error while reading StandardError of: \"{0}\" Error: \"{1}\"", cmdArgument, exc.Message);
                    return res;
                }
                catch (System.IO.IOException exc)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Error while reading StandardError of: \"{0}\" Error: \"{1}\"", cmdArgument, exc.Message);
                    return res;
                }

                try
                {
                    // Both pipes have already been read to their end here, so waiting for exit
                    // comes last and cannot stall on a full pipe.
                    process.WaitForExit();
                }
                /* Exception can be thrown. Behaviour proven by developers. */
                catch (System.InvalidOperationException exc)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Error while executing command: \"{0}\" Error: \"{1}\"", cmdArgument, exc.Message);
                    return res;
                }
                catch (System.SystemException exc)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Error while executing command: \"{0}\" Error: \"{1}\"", cmdArgument, exc.Message);
                    return res;
                }

                // Success only means the output was collected; the process's exit code is not
                // inspected, so a command that reports an error still returns a success result
                // with its text.
                return new VCResult<string>(output, true);
            }
        }
    }
}

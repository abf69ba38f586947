/*
 * Reads a value and the sub key names of a key under HKEY_LOCAL_MACHINE, read-only, and wraps each
 * outcome in a VCResult so callers check Succeeded instead of catching exceptions. Both methods
 * follow the same order: validate the input, open the sub key, treat a missing key as failure,
 * then read. The registry exceptions listed in each method become a logged, failed result.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using System;
using System.IO;
using System.Security;
using Microsoft.Win32;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCRegistryHelper : IVCRegistryHelper
    {
        /// <summary>
        /// Returns the requested key value or empty string
        /// </summary>
        /// <param name="subKeyPath">The sub key path e.g. "SOFTWARE\Microsoft\VisualStudio\SEClassicPackage"</param>
        /// <param name="key">The requested registry key e.g. "InstallationPath.NCU"</param>
        /// <returns>Returns a <see cref="VCResult{T}"/> instance, with the result value as content, if succeeded .
        /// <br/>If failed with .net exception, the exception is logged in the BTrace. Other return statuses are false and no message logged.</returns>
        public IVCResult<string> ReadLocalMachineSubKeyString(string subKeyPath, string key)
        {
            // Null or empty arguments produce the parameterless VCResult without opening the
            // registry. Every error path below returns that same parameterless result.
            if (string.IsNullOrEmpty(subKeyPath) || string.IsNullOrEmpty(key))
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid input!");
                return new VCResult<string>();
            }

            string result = string.Empty;
            try
            {
                // The second argument, false, opens the key read-only. The using block closes the
                // handle on every return path, including the early return for a null key.
                using (RegistryKey localRegisterKey = Registry.LocalMachine.OpenSubKey(subKeyPath, false))
                {
                    // OpenSubKey gives null when the path does not exist, which is reported as a
                    // failure rather than as an empty value.
                    if (localRegisterKey == null)
                    {
                        SLBTracer.Text(SLBTraceLevelProvider.Err(), "Registry path {0} is null -> maybe not available?", subKeyPath);
                        return new VCResult<string>();
                    }

                    // A missing value name yields the default string.Empty, so a successful empty
                    // string can mean the value is absent. Non-string values are converted with
                    // ToString; for example, a DWORD holding 1 becomes "1".
                    result = localRegisterKey.GetValue(key, string.Empty).ToString();
                }
            }
            catch (ArgumentNullException ex)
            {
                // Only the five exception types caught here become failed results; any other
                // exception propagates to the caller.
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", ex.Message);
                return new VCResult<string>();
            }
            catch (ObjectDisposedException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ObjectDisposedException: {0}", ex.Message);
                return new VCResult<string>();
            }
            catch (SecurityException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "System.Security.SecurityException: {0}", ex.Message);
                return new VCResult<string>();
            }
            catch (IOException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "System.IO.IOException: {0}", ex.Message);
                return new VCResult<string>();
            }
            catch (UnauthorizedAccessException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "UnauthorizedAccessException: {0}", ex.Message);
                return new VCResult<string>();
            }
            // This line is reached only after the key opened and GetValue completed, so success
            // never comes from a catch path.
            return new VCResult<string>(result, true);
        }

        /// <summary>
        /// Returns the all sub key names under a certain sub key
        /// </summary>
        /// <param name="subKeyPath">The requested sub key path e.g. "SOFTWARE\Siemens\KernelManager"</param>
        public IVCResult<string[]> GetSubKeyNames(string subKeyPath)
        {
            // The array stays null until the key opens, but every path that leaves it null returns
            // a failure before reaching the success return.
            string[] subKeyNames = null;
            if (string.IsNullOrEmpty(subKeyPath))
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid input!");
                return new VCResult<string[]>();
            }

            try
            {
                using (RegistryKey localRegisterKey = Registry.LocalMachine.OpenSubKey(subKeyPath, false))
                {
                    if (localRegisterKey == null)
                    {
                        SLBTracer.Text(SLBTraceLevelProvider.Err(), "Registry path {0} is null -> maybe not available?", subKeyPath);
                        return new VCResult<string[]>();
                    }

                    // An existing key with no children gives an empty array, which is returned as
                    // success, so callers must tell it apart from failure through Succeeded.
                    subKeyNames = localRegisterKey.GetSubKeyNames();
                }
            }
            catch (SecurityException ex)
            {
                // Each catch block logs the same message with the exception type included, so the
                // log shows which of the five cases fired.
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get subkeynames of RegistryKey: {0} : \"{1}\"", ex.GetType(), ex.Message);
                return new VCResult<string[]>();
            }
            catch (ObjectDisposedException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get subkeynames of RegistryKey: {0} : \"{1}\"", ex.GetType(), ex.Message);
                return new VCResult<string[]>();
            }
            catch (UnauthorizedAccessException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get subkeynames of RegistryKey: {0} : \"{1}\"", ex.GetType(), ex.Message);
                return new VCResult<string[]>();
            }
            catch (IOException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get subkeynames of RegistryKey: {0} : \"{1}\"", ex.GetType(), ex.Message);
                return new VCResult<string[]>();
            }
            catch (ArgumentNullException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get subkeynames of RegistryKey: {0} : \"{1}\"", ex.GetType(), ex.Message);
                return new VCResult<string[]>();
            }

            return new VCResult<string[]>(subKeyNames, true);
        }
    }
}

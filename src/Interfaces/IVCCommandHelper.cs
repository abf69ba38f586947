using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// Runs a shell command and returns what it wrote.
    /// </summary>
    public interface IVCCommandHelper
    {
        IVCResult<string> ExecuteShellCommand(string cmdArgument);
    }
}

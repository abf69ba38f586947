using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// Reads values and subkey names under the local machine hive.
    /// </summary>
    public interface IVCRegistryHelper
    {
        IVCResult<string> ReadLocalMachineSubKeyString(string subKeyPath, string key);
        IVCResult<string[]> GetSubKeyNames(string subKeyPath);
    }
}

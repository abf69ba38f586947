using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// Hashes a name.
    /// </summary>
    public interface IVCStringHashFactory
    {
        IVCResult<uint> CreateHash(string input);
    }
}

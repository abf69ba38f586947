using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// One stream of a compound file.
    /// </summary>
    public interface IVCCFStreamHelper
    {
        IVCResult<byte[]> GetData();
        bool SetData(byte[] data);
    }
}

using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// One storage of a compound file.
    /// </summary>
    public interface IVCCFStorageHelper
    {
        IVCResult<IVCCFStorageHelper> AddStorage(string storageName);
        IVCResult<IVCCFStorageHelper> GetStorage(string storageName);
        IVCResult<IVCCFStreamHelper> AddStream(string streamName);
        IVCResult<IVCCFStreamHelper> GetStream(string streamName);
        bool Delete(string entryName);
        IVCResult<IVCCFStorageHelper> OpenOrCreateStorageForWriting(string storageName);
    }
}

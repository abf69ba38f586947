using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// Creates, opens, commits and closes one compound file.
    /// </summary>
    public interface IVCCompoundFileHelper
    {
        bool CreateCompoundFile(string path, bool overwriteExisting);
        bool OpenCompoundFile(string path, bool readOnly);
        IVCResult<IVCCFStorageHelper> OpenRootStorage();
        bool Close();
        bool Commit(bool releaseMemory);
        bool ShrinkCompoundFile(string fileName);
    }
}

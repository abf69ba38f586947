using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// Given by the caller of VMxIOOAStation: the OA services and the job list settings.
    /// </summary>
    public interface IVMxIOOAStationDataProvider
    {
        IVMxOACommandServiceV1 OACommandService { get; }
        IVMxOADataDictionaryAccessServiceV1 DataDictionaryAccessService { get; }
        string JobListName { get; }
        uint JobListByteSize { get; }
    }
}

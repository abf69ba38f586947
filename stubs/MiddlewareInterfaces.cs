// Stand-in of the middleware interface assembly (namespace ...VirtualPlatform.Middleware.Interfaces
// and its .Internal part): the result, cookie, error, simulator-info, OA service and shared memory
// state types that the library's files import from it.
using System;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    public interface IVCResult<T>
    {
        T Value { get; }
        bool Succeeded { get; }
    }

    public interface IVCCookieHandler
    {
        uint FreeCookie { get; }
        bool ReleaseCookie(uint cookie);
        void Reset();
    }

    public enum VMxErrorCodes
    {
        OK
    }

    public interface IVMxErrorInfoV1
    {
        VMxErrorCodes ErrorCode { get; set; }
        uint ErrorTicket { get; set; }
    }

    public interface IVMxVCPInfoV1
    {
        string Name { get; set; }
        string Path { get; set; }
        string Family { get; set; }
        string DisplayBackendVersion { get; set; }
    }

    public interface IVMxOADictionaryRecordV1
    {
        string ComponentNameThisRecordBelongsTo { get; }
        uint ID { get; }
        string Name { get; }
    }

    public interface IVMxOACommandServiceV1
    {
        IVCResult<uint> StartSessionCommand(string jobListName);
        bool EndSessionCommand(uint sessionId);
        IVCResult<IVMxOADictionaryRecordV1> GetDictionaryIdCommand(string symbolName);
        IVCResult<IVMxOADictionaryRecordV1> GetDictionaryIdIgnoreVisibilityCommand(string symbolName);
        IVCResult<uint> CreateJobListInstance(string jobListName, uint jobListByteSize);
        bool CreateJobList(uint jobListId);
        bool InsertJobIntoJobList(uint jobListId, uint symbolId);
        bool SetJobArrayOfJobList(uint jobListId, uint[] symbolIds);
        bool InsertJobArrayIntoJobList(uint jobListId, uint[] symbolIds);
        bool CloseJobList(uint jobListId);
        bool ReleaseJobListInstance(uint jobListId);
    }

    public interface IVMxOADataDictionaryAccessServiceV1
    {
        IVCResult<bool> GetBool(string catalogName, string symbolName);
        IVCResult<byte> GetUInteger_8Bit(string catalogName, string symbolName);
        IVCResult<int> GetInteger_32Bit(string catalogName, string symbolName);
        IVCResult<int[]> GetIntegerArray_32Bit(string catalogName, string symbolName);
        IVCResult<uint[]> GetUIntegerArray_32Bit(string catalogName, string symbolName);
        IVCResult<double[]> GetDoubleArray(string catalogName, string symbolName);
        IVCResult<string[]> GetStringArray(string catalogName, string symbolName);
        bool SetBool(string catalogName, string symbolName, bool value);
        bool SetUInteger_8Bit(string catalogName, string symbolName, byte value);
    }

    public enum ENcuShmState
    {
        Invalid,
        SuccessfulCreated
    }
}

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    public enum VCThreadEventEnum
    {
    }

    public interface IVCWaitHelper
    {
        bool WaitForCondition(Func<bool> conditionCheckFunc);
        bool Sleep(int millisecondsTimeout);
    }
}

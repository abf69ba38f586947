using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// Reads and writes catalog values and runs a job list through the OA services.
    /// </summary>
    public interface IVMxIOOAStation
    {
        bool Initialize();
        bool Finalize();
        IVCResult<IVMxIOOAElementIdentity> ReadIdentity(string symbolName);
        IVCResult<IVMxIOOAElementIdentity> ReadIdentityIgnoreVisibility(string symbolName);
        IVCResult<bool> GetBitValue(IVMxIOOAElementIdentity elementIdentity);
        IVCResult<byte> GetByteValue(IVMxIOOAElementIdentity elementIdentity);
        IVCResult<int> GetSignedInteger32Value(IVMxIOOAElementIdentity elementIdentity);
        IVCResult<double[]> GetDoubleArray(IVMxIOOAElementIdentity elementIdentity);
        IVCResult<int[]> GetSignedInteger32BitArray(IVMxIOOAElementIdentity elementIdentity);
        bool SetBitValue(IVMxIOOAElementIdentity elementIdentity, bool value);
        bool SetByteValue(IVMxIOOAElementIdentity elementIdentity, byte value);
        IVCResult<uint[]> GetModifiedPLCSymbols();
        IVCResult<string[]> GetStringArray(IVMxIOOAElementIdentity elementIdentity);
        bool SetValue<T>(IVMxIOOAElementIdentity elementIdentity, T value) where T : struct;
        bool InsertJob(IVMxIOOAElementIdentity elementIdentity);
        bool SetJobArray(uint[] jobArray);
        bool InsertJobArray(uint[] jobArray);
    }
}

using System;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// Creates or opens a named shared memory and reads and writes values in it.
    /// </summary>
    public interface IVCShmHelper : IDisposable
    {
        string Name { get; }
        ulong ByteSize { get; }
        bool OpenSharedMemory(string name, ulong byteSize);
        bool CreateSharedMemory(string name, ulong size);
        bool CloseSharedMemory();
        bool IsReady();
        bool ResizeSharedMemory(ulong newByteSize);
        bool IsReadOnly();
        IVCByteResult<T> Read<T>(ulong nByteOffset) where T : struct;
        IVCByteResult<T[]> ReadArray<T>(ulong nByteOffset, uint nElements) where T : struct;
        IVCByteResult<string> ReadString(ulong nByteOffset, uint nMaxLength);
        IVCByteResult<string> ReadMultiByteString(ulong nByteOffset, uint nMultiByteMaxLength);
        IVCResult<bool> ReadBit(ulong nByteOffset, ushort nBitOffset);
        IVCResult<uint> Write<T>(T value, ulong nByteOffset) where T : struct;
        IVCResult<uint> WriteTerminatedString(string value, ulong nByteOffset);
        IVCResult<uint> WriteString(string value, ulong nByteOffset);
        IVCResult<uint> WriteMultiByteString(string value, ulong nByteOffset);
        bool WriteBit(bool value, ulong nByteOffset, ushort nBitOffset);
        IVCResult<uint> WriteArray<T>(ulong nByteOffset, T[] data) where T : struct;
    }
}

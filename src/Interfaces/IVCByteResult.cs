using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// A read result that also tells how many bytes the read took.
    /// </summary>
    public interface IVCByteResult<T> : IVCResult<T>
    {
        uint BytesUsed { get; }
    }
}

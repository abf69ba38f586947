using System.Security.AccessControl;
using System.Threading;

namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// A named semaphore.
    /// </summary>
    public interface IVCSemaphore
    {
        bool Create(int initialCount, int maximumCount);
        bool Create(int initialCount, int maximumCount, SemaphoreSecurity semaphoreSecurity);
        bool Create(int initialCount, int maximumCount, out bool createdNew);
        bool Release();
        bool TryLock();
        bool Lock(int timeoutMilliseconds);
        string GetName();
        WaitHandle GetWaitHandle();
    }
}

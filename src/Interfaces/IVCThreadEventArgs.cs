using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// Carries one thread event code.
    /// </summary>
    public interface IVCThreadEventArgs
    {
        VCThreadEventEnum ThreadEvent { get; set; }
    }
}

/*
 * Event arguments carrying one VCThreadEventEnum value, which the constructor sets and the public
 * setter can reassign.
 */
using System;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCThreadEventArgs : EventArgs, Siemens.VirtualCommisioning.Utilities.Interfaces.IVCThreadEventArgs
    {
        public Siemens.VirtualPlatform.Middleware.Interfaces.Internal.VCThreadEventEnum ThreadEvent { get; set; }

        public VCThreadEventArgs(Siemens.VirtualPlatform.Middleware.Interfaces.Internal.VCThreadEventEnum threadEvent) : base()
        {
            this.ThreadEvent = threadEvent;
        }
    }
}

/*
 * Serializable error result carried through the middleware interface by data contract. The
 * parameterless constructor yields OK with ticket 0, and the other constructors set the code and
 * optionally the ticket, which otherwise stays 0.
 */
using System.Runtime.Serialization;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    [DataContract(Namespace="http://siemens.example/vmx/datacontracts", Name="IVMxErrorInfo")]
    public class VCErrorInfo : IVMxErrorInfoV1
    {
        public VCErrorInfo()
        {
            ErrorCode = VMxErrorCodes.OK;
            ErrorTicket = 0;
        }

        public VCErrorInfo(VMxErrorCodes errorCode)
        {
            ErrorCode = errorCode;
            ErrorTicket = 0;
        }

        public VCErrorInfo(VMxErrorCodes errorCode, uint errorTicket)
        {
            ErrorCode = errorCode;
            ErrorTicket = errorTicket;
        }

        [DataMember]
        public VMxErrorCodes ErrorCode { get; set; }
        
        [DataMember]
        public uint ErrorTicket { get; set; }
        
    }
}

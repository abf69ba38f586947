/*
 * Serializable description record carried through the middleware interface by data contract, with
 * all four string properties as data members. The parameterless and name-only constructors set
 * every other member to the empty string rather than null, while the four-argument constructor
 * stores whatever it is given, null included.
 */
using System.Runtime.Serialization;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    [DataContract(Namespace = "http://siemens.example/vmx/datacontracts", Name = "IVMxVCPInfo")]
    public class VMxVCPInfo: IVMxVCPInfoV1
    {
        public VMxVCPInfo()
        {
            Name = string.Empty;
            Path = string.Empty;
            Family = string.Empty;
            DisplayBackendVersion = string.Empty;
        }

        public VMxVCPInfo(string name)
        {
            Name = name;
            Path = string.Empty;
            Family = string.Empty;
            DisplayBackendVersion = string.Empty;
        }

        public VMxVCPInfo(string name, string path, string family, string displayBackendVersion)
        {
            Name = name;
            Path = path;
            Family = family;
            DisplayBackendVersion = displayBackendVersion;
        }

        [DataMember]
        public string Name { get; set; }
        
        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public string Family { get; set; }

        [DataMember]
        public string DisplayBackendVersion { get; set; }
    }
}

/*
 * Lists three module kinds; Unknown comes first, so it is the enum's default value.
 */
namespace Siemens.VirtualCommisioning.Utilities
{
    public enum VCModuleTypeEnum
    {
        Unknown,
        Native,
        Managed
    }
}

/*
 * Lists three header states; NotInitialized comes first, so it is the enum's default value.
 */
namespace Siemens.VirtualCommisioning.Utilities
{
    public enum VCNcuShmHeaderStateEnum
    {
        NotInitialized,
        HeaderValid,
        ContentValid
    }
}

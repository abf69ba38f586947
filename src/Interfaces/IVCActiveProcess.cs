namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// Basic information about a running process, as VCActiveProcess holds it.
    /// </summary>
    public interface IVCActiveProcess
    {
        int Pid { get; }
        string ModuleName { get; }
        string FileName { get; }
    }
}

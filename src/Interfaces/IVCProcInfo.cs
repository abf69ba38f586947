namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// A snapshot of a process.
    /// </summary>
    public interface IVCProcInfo
    {
        int PID { get; }
        string ModuleName { get; }
        string FileName { get; }
        string MainWindowTitle { get; }
        IVCActiveProcess ToActiveProcess();
    }
}

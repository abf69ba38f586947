/*
 * Exposes the process-control interface by forwarding every call unchanged to a VCProcCtrlImpl
 * instance and returning its results as they come. The class adds no logic of its own.
 */
using Siemens.SAF.Utilities;
using Siemens.SAF.Utilities.Interfaces;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCProcCtrl : IVCProcCtrl
    {
        /// <summary>
        /// Created once per instance and shared by all forwarded calls, so any state it keeps lasts
        /// as long as this object.
        /// </summary>
        private readonly VCProcCtrlImpl _impl;

        public VCProcCtrl()
        {
            // The implementation receives its file, path and process helpers through its
            // constructor. This parameterless constructor always supplies the concrete SUFile,
            // SUPath and VCProcess types.
            _impl = new VCProcCtrlImpl(new SUFile(), new SUPath(), new VCProcess());
        }

        #region IVCProcCtrl interface implementation

        /// <summary>
        /// Both overloads of IsActiveProcess and of TerminateProcess map one-to-one to the
        /// implementation's methods with the same name and signature.
        /// </summary>
        public IVCResult<bool> IsActiveProcess(string processName, string executableFilePath, string executableName)
        {
            return _impl.IsActiveProcess(processName, executableFilePath, executableName);
        }

        public bool IsActiveProcess(IVCProcInfo processInformation)
        {
            return _impl.IsActiveProcess(processInformation);
        }

        public bool WaitForClose(int processId, int maxWaitTime)
        {
            return _impl.WaitForClose(processId, maxWaitTime);
        }

        public bool CloseProcessMainWindow(int processId)
        {
            return _impl.CloseProcessMainWindow(processId);
        }

        public bool TerminateProcess(IVCProcInfo processInformation)
        {
            return _impl.TerminateProcess(processInformation);
        }

        public bool TerminateProcess(int processId)
        {
            return _impl.TerminateProcess(processId);
        }

        public bool StartProcess(string executableFilePath, string processArguments)
        {
            return _impl.StartProcess(executableFilePath, processArguments);
        }

        public IVCResult<int> StartProcessAndGetProcessId(string executableFilePath, string processArguments)
        {
            return _impl.StartProcessAndGetProcessId(executableFilePath, processArguments);
        }

        public IVCResult<IVCProcInfo> StartUIProcess(string executableFilePath, string processArguments, int waitForInputIdleTime)
        {
            return _impl.StartUIProcess(executableFilePath, processArguments, waitForInputIdleTime);
        }

        #endregion
    }
}

using System;

namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// Arguments and their types for a reflective call.
    /// </summary>
    public interface IVCFunctionParameters
    {
        bool AddParameter(Object param);
        bool AddRefParameter(Object param);
        void Clear();
        Object[] Parameters { get; set; }
        Type[] ParametersTypes { get; }
    }
}

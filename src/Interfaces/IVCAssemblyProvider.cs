namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// Loads one plug-in assembly and calls into it by reflection.
    /// </summary>
    public interface IVCAssemblyProvider
    {
        bool LoadAssembly();
        bool CreateInstance(string className, out object instance);
        bool CallStaticFunction(string className, string functionName, out object functionResult);
        bool CallObjFunction(object obj, string functionName, out object functionResult);
        bool CallObjFunction(object obj, string functionName, ref IVCFunctionParameters parameters, out object functionResult);
    }
}

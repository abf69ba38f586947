/*
 * Holds two string constants, a data source component name and a dictionary entry key.
 */
namespace Siemens.VirtualCommisioning.Utilities
{
    internal class VMxIOOADefinition
    {
        public const string DataSourceComponent = "PLCSimAdv";
        public const string ModifiedPLCSymbolsDictionaryEntryName = "ModifiedPLCSymbols";
    }
}

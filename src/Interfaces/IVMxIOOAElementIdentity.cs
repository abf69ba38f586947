namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// Catalog, symbol and dictionary id of one OA element.
    /// </summary>
    public interface IVMxIOOAElementIdentity
    {
        string CatalogName { get; set; }
        string SymbolName { get; set; }
        uint ID { get; set; }
    }
}

using System.Xml.XPath;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// A source of settings XML; VCSettingXmlHelper asks it for the navigator to query.
    /// </summary>
    public interface IVCSettingXmlHelperInstance
    {
        bool IsValid();
        IVCResult<XPathNavigator> InitXPathNavigator();
        IVCResult<XPathNodeIterator> Select(string xPath);
        IVCResult<XPathNavigator> SelectSingleNode(string xPath);
    }
}

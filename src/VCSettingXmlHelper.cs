using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Runs namespace-qualified XPath queries over a navigator supplied by the owning source
    /// helper.
    /// </summary>
    public class VCSettingXmlHelper
    {
        private XPathNavigator _xmlXPathNavigator;
        private XmlNamespaceManager _xmlNamespaceManager;
        private readonly IVCSettingXmlHelperInstance _xmlSettingXmlHelper;

        public VCSettingXmlHelper(IVCSettingXmlHelperInstance settingXmlHelper)
        {
            _xmlSettingXmlHelper = settingXmlHelper;

        }

        public XPathNodeIterator Select(string xPath)
        {
            // Null here means Init failed or was never called.
            if (_xmlXPathNavigator == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access XPath navigator!");
                return null;
            }

            return _xmlXPathNavigator.Select(AppendNamespaceToXPathQuery(xPath), _xmlNamespaceManager);
        }

        public XPathNavigator SelectSingleNode(string xPath)
        {
            if (_xmlXPathNavigator == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access XPath navigator!");
                return null;
            }

            return _xmlXPathNavigator.SelectSingleNode(AppendNamespaceToXPathQuery(xPath), _xmlNamespaceManager);
        }

        public bool Init()
        {
            if (_xmlSettingXmlHelper == null)
                return false;
            
            IVCResult<XPathNavigator> result = _xmlSettingXmlHelper.InitXPathNavigator();
            if (!result.Succeeded)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "InitXPathNavigator failed!");
                return false;
            }
            
            _xmlXPathNavigator = result.Value;
            _xmlNamespaceManager = new XmlNamespaceManager(_xmlXPathNavigator.NameTable);
            // Every element step of a query is prefixed with this prefix, so element names must
            // live in this namespace to match.
            _xmlNamespaceManager.AddNamespace("ns", "http://www.siemens.example/840evo.xsd");

            return true;
        }
        
        /// <summary>
        /// Qualifies each step: "Settings/Item" or "/Settings//Item" becomes
        /// "/ns:Settings/ns:Item"; empty segments are dropped, so "//" descendant steps collapse
        /// and relative queries become absolute. An attribute step ("@name") or a node test such as
        /// "text()" is kept unprefixed.
        /// </summary>
        private static string AppendNamespaceToXPathQuery(string query)
        {
            StringBuilder sb = new StringBuilder();
            var items = query.Split('/');
            foreach (string path in items)
            {
                if (path.Length > 0)
                    sb.Append(string.Format(CultureInfo.InvariantCulture, path.StartsWith("@") || path.EndsWith(")") ? "/{0}" : "/ns:{0}", path));
            }
            
            return sb.ToString();
        }
    }
}

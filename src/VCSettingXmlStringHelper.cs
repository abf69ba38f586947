/*
 * Exposes namespace-qualified XPath queries over XML held in a string. The constructor stores the
 * content and lets VCSettingXmlHelper.Init call back into the explicitly implemented
 * InitXPathNavigator, which parses the string into an XPathDocument. Select and SelectSingleNode
 * forward to that helper.
 */
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCSettingXmlStringHelper : IVCSettingXmlHelperInstance
    {
        private readonly VCSettingXmlHelper _xmlSettingsHelper;
        private readonly string _xmlContent;
        
        public VCSettingXmlStringHelper(string xmlContent)
        {
            _xmlContent = xmlContent;
            _xmlSettingsHelper = new VCSettingXmlHelper(this);
            _xmlSettingsHelper.Init();
        }

        public bool IsValid()
        {
            // Only checks for non-empty text; whether the XML is well formed is found out when the
            // document is parsed.
            return _xmlContent != null && _xmlContent.Length > 0;
        }

        /// <summary>
        /// Explicit implementation, so the method is reachable only through
        /// IVCSettingXmlHelperInstance, the way VCSettingXmlHelper calls it.
        /// </summary>
        IVCResult<XPathNavigator> IVCSettingXmlHelperInstance.InitXPathNavigator()
        {
            if (!IsValid())
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid xml string!");
                return new VCResult<XPathNavigator>();
            }
            
            XPathDocument doc;
            XmlReader reader = XmlReader.Create(new StringReader(_xmlContent));
            try
            {
                doc = new XPathDocument(reader);
            }
            catch (XmlException xe)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Failed to read xml string {0}: {1}!", _xmlContent, xe.Message);
                return new VCResult<XPathNavigator>();
            }

            return new VCResult<XPathNavigator>(doc.CreateNavigator(), true);
        }
        
        public IVCResult<XPathNodeIterator> Select(string xPath)
        {
            return _xmlSettingsHelper == null ? 
                new VCResult<XPathNodeIterator>() 
                : new VCResult<XPathNodeIterator>(_xmlSettingsHelper.Select(xPath), true);
        }
        
        public IVCResult<XPathNavigator> SelectSingleNode(string xPath)
        {
            return _xmlSettingsHelper == null ? 
                new VCResult<XPathNavigator>() 
                : new VCResult<XPathNavigator>(_xmlSettingsHelper.SelectSingleNode(xPath), true);
        }
    }
}

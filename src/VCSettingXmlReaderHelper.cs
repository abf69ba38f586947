/*
 * Exposes namespace-qualified XPath queries over XML read from an XmlReader. The reader, an
 * assembly type and an XSD name go into a VCXmlReaderInfo, and the constructor then creates a
 * VCSettingXmlHelper and runs Init, which calls back into InitXPathNavigator here to check
 * validity and get the navigator. Select and SelectSingleNode only forward to that helper, so a
 * failed Init shows up as a null Value rather than an exception.
 */
using System.Xml;
using System.Xml.XPath;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCSettingXmlReaderHelper : IVCSettingXmlHelperInstance
    {
        private readonly VCXmlReaderInfo _xmlReaderInfo;
        private readonly VCSettingXmlHelper _xmlSettingsHelper;

        public VCSettingXmlReaderHelper(XmlReader xmlReader, System.Type xsdResourceAssemblyType, string xsdName)
        {
            _xmlReaderInfo = new VCXmlReaderInfo(xmlReader, xsdResourceAssemblyType, xsdName);
            _xmlSettingsHelper = new VCSettingXmlHelper(this);
            // Init calls back into InitXPathNavigator on this instance, so _xmlReaderInfo must be
            // assigned before this line.
            _xmlSettingsHelper.Init();
        }

        /// <summary>
        /// Validity is decided by VCXmlReaderInfo; this method adds an error trace for each failing
        /// case.
        /// </summary>
        public bool IsValid()
        {
            if (_xmlReaderInfo == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access xml");
                return false;
            }
            
            if (!_xmlReaderInfo.IsValid())
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "XML is not valid!");
                return false;
            }

            return true;
        }

        public IVCResult<XPathNavigator> InitXPathNavigator()
        {
            IVCResult<XPathNavigator> result = new VCResult<XPathNavigator>();
            
            if (!IsValid())
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid xml file!");
                return result;
            }
            
            if (_xmlReaderInfo == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access xml");
                return result;
            }

            // The navigator result is returned as is, so its Succeeded flag decides whether Init
            // stores a navigator and namespace manager.
            return _xmlReaderInfo.GetXPathNavigator();
        }
        
        public IVCResult<XPathNodeIterator> Select(string xPath)
        {
            return _xmlSettingsHelper == null ? 
                new VCResult<XPathNodeIterator>() : 
                new VCResult<XPathNodeIterator>(_xmlSettingsHelper.Select(xPath), true);
        }
        
        public IVCResult<XPathNavigator> SelectSingleNode(string xPath)
        {
            return _xmlSettingsHelper == null ? 
                new VCResult<XPathNavigator>() : 
                new VCResult<XPathNavigator>(_xmlSettingsHelper.SelectSingleNode(xPath), true);
        }
    }
}

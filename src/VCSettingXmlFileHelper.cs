/*
 * Provides namespace-qualified XPath queries over an XML settings file. The constructor builds the
 * file info, then creates a VCSettingXmlHelper whose Init calls back into InitXPathNavigator here,
 * which checks validity and gets the navigator from the file info. Select and SelectSingleNode
 * then only forward to that helper. The constructor ignores Init's result, so a failed init shows
 * up only as null query values.
 */
using System.Xml.XPath;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCSettingXmlFileHelper : IVCSettingXmlHelperInstance
    {
        private readonly VCXmlFileInfo _xmlFileInfo;
        private readonly VCSettingXmlHelper _xmlSettingsHelper;

        public VCSettingXmlFileHelper(string xmlFile, System.Type xsdResourceAssemblyType)
        {
            _xmlFileInfo = new VCXmlFileInfo(xmlFile, xsdResourceAssemblyType);
            // Has to follow the assignment of _xmlFileInfo, because Init reaches it through
            // InitXPathNavigator.
            _xmlSettingsHelper = new VCSettingXmlHelper(this);
            _xmlSettingsHelper.Init();
        }

        public bool IsValid()
        {
            if (_xmlFileInfo == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access xml");
                return false;
            }
            
            if (!_xmlFileInfo.IsValid())
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "XML Config file {0} is not valid!", _xmlFileInfo.XmlFilePath);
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
            
            if (_xmlFileInfo == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access xml");
                return result;
            }
            
            return _xmlFileInfo.GetXPathNavigator();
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

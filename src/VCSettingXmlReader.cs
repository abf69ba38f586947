/*
 * Reads XML settings from a file path or an in-memory string and passes each node matched by an
 * XPath query to a caller callback. Both methods check the input and the callback, build the
 * matching file or string helper, run Select, and combine the callback results with a logical AND.
 * VCSettingXmlHelper qualifies the query, so element names are given without prefixes.
 */
using System;
using System.Xml.XPath;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.SAF.Utilities;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCSettingXmlReader
    {
        public VCSettingXmlReader()
        {}
        
        /// <summary>
        /// Returns false before any reading if the path is empty or the file is absent, if
        /// selectItemAction is null, or if the query yields no iterator; a null path throws when
        /// IsValidXmlFile reads its Length.
        /// </summary>
        public bool ReadXPathItemsFromFile(string xmlFilePath, string xpath, System.Type xsdResourceAssemblyType, Func<XPathNavigator, bool> selectItemAction)
        {
            if (!IsValidXmlFile(xmlFilePath))
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid xml file!");
                return false;
            }

            if (selectItemAction == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "No item selector!");
                return false;
            }
            
            var helper = new VCSettingXmlFileHelper(xmlFilePath, xsdResourceAssemblyType);
            var querryResult = helper.Select(xpath);
            if (!querryResult.Succeeded || querryResult.Value == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Selecting xpath failed!");
                return false;
            }

            var selectItemExecutionResult = true;
            // Using &= instead of && keeps calling the callback after one returns false: with
            // three nodes returning true, false, true, all three are visited and the result is
            // false.
            foreach (XPathNavigator xpathnav in querryResult.Value)
            {
                selectItemExecutionResult &= selectItemAction(xpathnav);
            }

            return selectItemExecutionResult;
        }
        
        public bool ReadXPathItemsFromXmlString(string xmlContent, string xpath, Func<XPathNavigator, bool> selectItemAction)
        {
            if (!IsValidXmlString(xmlContent))
            {
                // Empty content is logged at information level, unlike the error-level checks
                // elsewhere.
                SLBTracer.Trace(SLBTraceLevelProvider.Inf(), "Invalid xml content!");
                return false;
            }

            if (selectItemAction == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "No item selector!");
                return false;
            }

            var helper = new VCSettingXmlStringHelper(xmlContent);
            var querryResult = helper.Select(xpath);
            if (!querryResult.Succeeded || querryResult.Value == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Selecting xpath failed!");
                return false;
            }

            var selectItemExecutionResult = true;
            foreach (XPathNavigator xpathnav in querryResult.Value)
            {
                selectItemExecutionResult &= selectItemAction(xpathnav);
            }

            return selectItemExecutionResult;
        }

        private bool IsValidXmlFile(string xmlFilePath)
        {
            // An empty path fails without touching the file system; beyond that, existence is the
            // only test here.
            if (xmlFilePath.Length == 0)
                return false;
            
            var fileHelper = new SUFileHelper(xmlFilePath, false);
            return fileHelper.Exists();
        }

        private bool IsValidXmlString(string xmlContent)
        {
            return xmlContent.Length > 0;
        }
    }
}

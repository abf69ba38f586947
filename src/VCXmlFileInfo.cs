/*
 * Loads an XML file from disk into an XDocument once, at construction, and keeps its path and
 * schema name. It then offers schema validation and XPath navigation over that in-memory copy.
 * Load failures are only logged and leave the document null, so IsValid returns false and
 * GetXPathNavigator returns a default result. Validation is handed to VCXmlSchemaValidator, with
 * the schema taken from the resources of the given type's assembly. Later changes to the file are
 * not seen by an instance; VCXmlFileDataSerializer builds a new one before each check for that
 * reason.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using System;
using System.Xml.Linq;
using System.Xml.XPath;
using Siemens.SAF.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCXmlFileInfo
    {
        /// <summary>
        /// Appended to the XML file's name by the two-argument constructor to form XsdName.
        /// </summary>
        const string _schemaFileExtension = ".xsd";
        System.Type _resourceAssemblyType = null;
        XDocument _xDocument = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlFilePath">xml file path</param>
        /// <param name="resourceAssemblyType">type from the assembly containing the xsd resource</param>
        public VCXmlFileInfo(string xmlFilePath, System.Type resourceAssemblyType)
        {
            XmlFilePath = xmlFilePath;
            // XmlFilePath must be set first, because GetXmlFileName reads it through SUFileHelper.
            XsdName = GetXmlFileName() + _schemaFileExtension;
            _resourceAssemblyType = resourceAssemblyType;
            // Failure is only logged; the instance is still usable for XmlFilePath and XsdName.
            if (!InitializeXDocument())
            {
                SLBTracer.Err("Could not initialize xdocument");
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlFilePath">xml file path</param>
        /// <param name="xsdName">xsd file name</param>
        /// <param name="resourceAssemblyType">type from the assembly containing the xsd resource</param>
        public VCXmlFileInfo(string xmlFilePath, string xsdName, System.Type resourceAssemblyType)
        {
            XmlFilePath = xmlFilePath;
            // Taken as given without checks; a blank name makes the validator return false.
            XsdName = xsdName;
            _resourceAssemblyType = resourceAssemblyType;
            if (!InitializeXDocument())
            {
                SLBTracer.Err("Could not initialize xdocument");
            }
        }

        #region Public

        #region Properties
        /// <summary>
        /// Xml file path
        /// </summary>
        public string XmlFilePath { get; private set; }

        // Xsd name
        public string XsdName { get; private set; }

        #endregion


        bool InitializeXDocument()
        {
            // Only null or empty is rejected here; a whitespace-only path goes on to the existence
            // check.
            if (string.IsNullOrEmpty(XmlFilePath))
            {
                SLBTracer.Err("Invalid input data!");
                return false;
            }

            // Checked before loading so a missing file is logged and reported as false rather than
            // thrown.
            if (!XmlFileExists())
            {
                SLBTracer.Err("Xml file {0} dosen't exists!", XmlFilePath);
                return false;
            }

            try
            {
                // Only XmlException is caught here; I/O or access errors from loading propagate
                // out of the constructor.
                _xDocument = XDocument.Load(XmlFilePath);
            }
            catch (System.Xml.XmlException e)
            {
                SLBTracer.Err("XDocument Load Exception: {0}", e.ToString());
                return false;
            }

            if (_xDocument == null)
            {
                SLBTracer.Err("No xml document avaiable!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check if xml file is valid
        /// </summary>
        public bool IsValid()
        {
            if (_xDocument == null)
            {
                SLBTracer.Err("No xml access possible");
                return false;
            }

            // The schema is resolved again on each call, using the name fixed at construction.
            var xmlValidator = new VCXmlSchemaValidator(_xDocument, _resourceAssemblyType, XsdName);
            return xmlValidator.IsValid();
        }


        public IVCResult<XPathNavigator> GetXPathNavigator()
        {
            if (_xDocument == null)
            {
                SLBTracer.Err("No xml access possible");
                return new VCResult<XPathNavigator>();
            }
            // Navigates the copy loaded at construction, not the current file on disk.
            return new VCResult<XPathNavigator>( _xDocument.CreateNavigator(), true);
        }

        #endregion


        bool XmlFileExists()
        {
            var fileHelper = new SUFileHelper(XmlFilePath, false);
            return fileHelper.Exists();
        }

        string GetXmlFileName()
        {
            var fileHelper = new SUFileHelper(XmlFilePath, false);
            return fileHelper.GetFileName(false);
        }
    }



}

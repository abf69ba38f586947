/*
 * Reads an XML file into an object of type T with XmlSerializer, and writes that object back to
 * the file. Before each read, the file is loaded again into a VCXmlFileInfo and checked against an
 * XSD schema. VCXmlSchemaValidator fetches that schema as a resource from the assembly of a given
 * type and validates the XDocument against it. Failures of the filtered exception types are logged
 * through SLBTracer and returned as false instead of being thrown. VCXmlReaderInfo does the same
 * loading and checking for an XmlReader instead of a file path.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using System;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Pairs one XML file with a SerializationObj of type T. The file must pass the schema check
    /// before it is read, but SaveData writes without any schema check.
    /// </summary>
    public class VCXmlFileDataSerializer<T>
    {
        #region Private
        /// <summary>
        /// Stays null when the constructor got a blank path or schema name. IsValid, ReadData and
        /// SaveData then return false.
        /// </summary>
        VCXmlFileInfo _xmlFile = null;
        /// <summary>
        /// Kept so that IsValid can rebuild _xmlFile with the same resource assembly.
        /// </summary>
        Type _resourceObjectType = null;
        #endregion


        #region Construction
        /// <summary>
        /// The schema name is not given here; VCXmlFileInfo derives it from the XML file's name
        /// plus ".xsd". The file is loaded at once, but a missing file is only logged, so SaveData
        /// can still create it later.
        /// </summary>
        public VCXmlFileDataSerializer(string xmlFilePath, Type resourceObjectType)
        {
            if (!String.IsNullOrWhiteSpace(xmlFilePath))
            {
                _xmlFile = new VCXmlFileInfo(xmlFilePath, resourceObjectType);
                _resourceObjectType = resourceObjectType;
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlFilePath">xml file path</param>
        /// <param name="xsdName">xsd file name</param>
        /// <param name="resourceObjectType">type from the assembly containing the xsd resource</param>
        public VCXmlFileDataSerializer(string xmlFilePath, string xsdName, Type resourceObjectType)
        {
            // Both strings must be non-blank, or the instance is left without a file and every
            // operation returns false.
            if (!String.IsNullOrWhiteSpace(xmlFilePath) && !String.IsNullOrWhiteSpace(xsdName))
            {
                _xmlFile = new VCXmlFileInfo(xmlFilePath, xsdName, resourceObjectType);
                _resourceObjectType = resourceObjectType;
            }
        }
        #endregion

        #region Public

        #region Properties
        /// <summary>
        /// Data that will be deserialized using xml settings
        /// </summary>
        public T SerializationObj { get; set; } = default(T);
        #endregion

        /// <summary>
        /// Deserialize xmlFile content and stores in SerializationObj object 
        /// </summary>
        public bool ReadData()
        {
            // A file that fails the schema check is not deserialized, and SerializationObj keeps
            // its previous value.
            if (!IsValid())
            {
                SLBTracer.Err("VCXmlFileDataSerializer.ReadData -> invalid xmlFile!");
                return false;
            }

            try
            {
                // FileShare.Read lets other readers open the file while it is read, but not
                // writers.
                using (FileStream fileStream = new FileStream(_xmlFile.XmlFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // XmlSerializer reports malformed or mismatched content as
                    // InvalidOperationException, which the filter below catches.
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    // SerializationObj is replaced only when deserialization completes without an
                    // exception.
                    SerializationObj = (T)serializer.Deserialize(fileStream);
                }
            }
            catch (Exception exc) when (exc is ArgumentNullException || exc is ArgumentException
                                  || exc is NotSupportedException || exc is FileNotFoundException
                                  || exc is IOException || exc is System.Security.SecurityException
                                  || exc is DirectoryNotFoundException || exc is UnauthorizedAccessException
                                  || exc is PathTooLongException || exc is ArgumentOutOfRangeException
                                  || exc is InvalidOperationException)
            {
                // Only the exception types in the filter are logged and turned into false; any
                // other exception propagates to the caller.
                SLBTracer.Err("VCXmlFileDataSerializer.ReadData (path:{1}) Exception occurred: {0}", exc.ToString(), _xmlFile.XmlFilePath);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check if xml file is valid
        /// </summary>
        public bool IsValid()
        {
            // The file is loaded again for each check, so what is validated is the file as it is
            // now, including one written or created after construction.
            if (_xmlFile != null)
            {
                _xmlFile = new VCXmlFileInfo(_xmlFile.XmlFilePath, _xmlFile.XsdName, _resourceObjectType);
            }
            // With a null _xmlFile the log shows an empty path, because the null-conditional
            // operator yields null.
            if (_xmlFile == null || !_xmlFile.IsValid())
            {
                SLBTracer.Err("VCXmlFileDataSerializer.ReadData XML file {0} is invalid!", _xmlFile?.XmlFilePath);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Save SerializationObj content in xml file from file xmlPath
        /// </summary>
        public bool SaveData()
        {
            // A non-null _xmlFile is the only precondition, so the target file need not exist yet
            // or pass validation.
            if (_xmlFile == null)
            {
                SLBTracer.Err("Can't access xml file!");
                return false;
            }

            try
            {
                // StreamWriter creates the file or truncates an existing one before anything is
                // serialized.
                using (StreamWriter writer = new StreamWriter(_xmlFile.XmlFilePath))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    // An InvalidOperationException thrown during serialization is not in the
                    // filter below, so it propagates.
                    serializer.Serialize(writer, SerializationObj);
                }
            }
            catch (Exception exc) when (exc is UnauthorizedAccessException
                                 || exc is ArgumentException
                                 || exc is ArgumentNullException
                                 || exc is DirectoryNotFoundException
                                 || exc is PathTooLongException
                                 || exc is IOException)
            {
                SLBTracer.Err("VCXmlFileDataSerializer.SaveData (path:{1}) Exception occurred: {0}", exc.ToString(), _xmlFile.XmlFilePath);
                return false;
            }
            return true;
        }

        #endregion
    }

    #region Helper classes



    /// <summary>
    /// Loads XML from a caller-supplied XmlReader instead of a path, so the schema name must always
    /// be given explicitly.
    /// </summary>
    class VCXmlReaderInfo
    {
        readonly Type _resourceAssemblyType;
        readonly string _xsdName;
        /// <summary>
        /// Null when loading failed; IsValid and GetXPathNavigator check for this before using it.
        /// </summary>
        System.Xml.Linq.XDocument _xDocument;

        public VCXmlReaderInfo(System.Xml.XmlReader xmlReader, Type resourceAssemblyType, string xsdName)
        {
            _resourceAssemblyType = resourceAssemblyType;
            _xsdName = xsdName;
            // A load failure is only logged, so the object is still constructed, with no document.
            if (!InitializeXDocument(xmlReader))
            {
                SLBTracer.Err("Could not initialize xdocument");
            }
        }

        private bool InitializeXDocument(System.Xml.XmlReader xmlReader)
        {
            if (xmlReader == null)
            {
                SLBTracer.Err("Invalid input data!");
                return false;
            }

            try
            {
                // Loads from the reader without disposing it, so the caller keeps ownership of the
                // reader.
                _xDocument = System.Xml.Linq.XDocument.Load(xmlReader);
            }
            catch (Exception exc) when (exc is System.IO.IOException ||
                              exc is NotSupportedException ||
                              exc is ObjectDisposedException ||
                              exc is System.Xml.XmlException)
            {
                SLBTracer.Err("XDocument Load Exception: {0}", exc.ToString());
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

            // A new validator is built on each call, so the schema resource is looked up every
            // time.
            var xmlValidator = new VCXmlSchemaValidator(_xDocument, _resourceAssemblyType, _xsdName);
            return xmlValidator.IsValid();
        }


        public IVCResult<System.Xml.XPath.XPathNavigator> GetXPathNavigator()
        {
            if (_xDocument == null)
            {
                SLBTracer.Err("No xml access possible");
                return new VCResult<System.Xml.XPath.XPathNavigator>();
            }
            // Creates a new navigator over the in-memory document on each call.
            return new VCResult<System.Xml.XPath.XPathNavigator>(_xDocument.CreateNavigator(), true);
        }
    }

    /// <summary>
    /// Validates an XDocument against an XSD that is looked up by name among the resources of the
    /// assembly containing the given type.
    /// </summary>
    class VCXmlSchemaValidator
    {
        readonly System.Xml.Linq.XDocument _xmlDocument;
        readonly Type _resourceAssemblyType;
        readonly string _xsdName;

        /// <summary>
        /// Leaves every field null, so IsValid fails its input check and returns false.
        /// </summary>
        public VCXmlSchemaValidator()
        {
        }

        public VCXmlSchemaValidator(System.Xml.Linq.XDocument xmlDocument, Type resourceAssemblyType, string xsdName)
        {
            _xmlDocument = xmlDocument;
            _resourceAssemblyType = resourceAssemblyType;
            _xsdName = xsdName;
        }


        /// <summary>
        /// Check if xml file is valid
        /// </summary>
        public bool IsValid()
        {
            // Any missing input returns false before the resource lookup is attempted.
            if (_xmlDocument == null || _resourceAssemblyType == null || String.IsNullOrWhiteSpace(_xsdName))
            {
                SLBTracer.Err("Invalid input data!");
                return false;
            }

            // Captured by the validation callback, which sets it on every reported problem.
            bool bErrors = false;
            //get xsd associated with xml
            var schemaResult = new Siemens.SAF.Utilities.SUAssemblyResourceProvider(_resourceAssemblyType).GetXmlSchemaDefinition(_xsdName);
            // A schema that cannot be found or loaded counts as invalid, not as an exception.
            if (!schemaResult.Succeeded)
            {
                SLBTracer.Err("GetSchema failed!");
                return false;
            }

            try
            {
                //validate xml against schema
                _xmlDocument.Validate(schemaResult.Value, (p, e) =>
                {
                    // Because a handler is supplied, XDocument.Validate reports each problem here
                    // instead of throwing, so all problems are logged in one pass.
                    SLBTracer.Err(e.ToString());
                    bErrors = true;
                });
            }
            catch (System.Xml.Schema.XmlSchemaValidationException e)
            {
                SLBTracer.Err("Validation Exception: {0}", e.ToString());
                bErrors = true;
            }
            // The handler does not check the event Severity, so a warning alone also makes the
            // result false.
            return !bErrors;
        }
    }
    #endregion
}

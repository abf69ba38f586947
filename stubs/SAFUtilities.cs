// Stand-in of the file, path, folder and resource helpers (namespaces ...SAF.Utilities and
// ...SAF.Utilities.Interfaces) that the library calls, over System.IO and the manifest resources
// of an assembly.
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using Siemens.SAF.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.SAF.Utilities.Interfaces
{
    public interface ISUFile
    {
        bool Exists(string path);
    }

    public interface ISUPath
    {
        SUResult<string> GetFullPath(string path);
        SUResult<string> GetDirectoryName(string path);
    }
}

namespace Siemens.SAF.Utilities
{
    public class SUResult<T> : IVCResult<T>
    {
        public SUResult()
        {
        }

        public SUResult(T value)
        {
            Value = value;
            Succeeded = true;
        }

        public T Value { get; private set; }
        public bool Succeeded { get; private set; }
    }

    public class SUFile : ISUFile
    {
        public bool Exists(string path)
        {
            return File.Exists(path);
        }
    }

    public class SUPath : ISUPath
    {
        public SUResult<string> GetFullPath(string path)
        {
            return Try(() => Path.GetFullPath(path));
        }

        public SUResult<string> GetDirectoryName(string path)
        {
            return Try(() => Path.GetDirectoryName(path));
        }

        internal static SUResult<string> Try(Func<string> pathFunction)
        {
            try
            {
                string value = pathFunction();
                return value == null ? new SUResult<string>() : new SUResult<string>(value);
            }
            catch (Exception e) when (e is ArgumentException || e is NotSupportedException || e is PathTooLongException || e is System.Security.SecurityException)
            {
                return new SUResult<string>();
            }
        }
    }

    public class SUFileHelper
    {
        private readonly string _path;

        public SUFileHelper(string path) : this(path, false)
        {
        }

        /// <summary>
        /// With expandEnvironmentVariables set, %NAME% parts of the path are replaced by their
        /// values.
        /// </summary>
        public SUFileHelper(string path, bool expandEnvironmentVariables)
        {
            _path = expandEnvironmentVariables && path != null ? Environment.ExpandEnvironmentVariables(path) : path;
        }

        public bool Exists()
        {
            return File.Exists(_path);
        }

        /// <summary>
        /// Null when the path can't be read, empty when it names no folder.
        /// </summary>
        public string GetDirPath()
        {
            return SUPath.Try(() => Path.GetDirectoryName(_path)).Value;
        }

        /// <summary>
        /// "C:\cfg\axis.xml" gives "axis", or "axis.xml" with the extension.
        /// </summary>
        public string GetFileName(bool withExtension)
        {
            return SUPath.Try(() => withExtension ? Path.GetFileName(_path) : Path.GetFileNameWithoutExtension(_path)).Value;
        }
    }

    public class SUDirHelper
    {
        private readonly string _path;

        public SUDirHelper(string path)
        {
            _path = path;
        }

        public bool Exists()
        {
            return Directory.Exists(_path);
        }

        public bool Create()
        {
            try
            {
                Directory.CreateDirectory(_path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Reads resources embedded in the assembly of the given type.
    /// </summary>
    public class SUAssemblyResourceProvider
    {
        private readonly Type _type;

        public SUAssemblyResourceProvider(Type type)
        {
            _type = type;
        }

        /// <summary>
        /// The schema from the manifest resource whose name ends with xsdName; failed when there is
        /// none or it does not parse.
        /// </summary>
        public SUResult<XmlSchemaSet> GetXmlSchemaDefinition(string xsdName)
        {
            var assembly = _type.Assembly;
            string resourceName = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n == xsdName || n.EndsWith("." + xsdName, StringComparison.Ordinal));
            if (resourceName == null)
            {
                return new SUResult<XmlSchemaSet>();
            }

            try
            {
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    var schemas = new XmlSchemaSet();
                    schemas.Add(XmlSchema.Read(stream, null));
                    schemas.Compile();
                    return new SUResult<XmlSchemaSet>(schemas);
                }
            }
            catch (Exception e) when (e is XmlException || e is XmlSchemaException)
            {
                return new SUResult<XmlSchemaSet>();
            }
        }
    }
}

/*
 * Inspects a module file on disk and, for managed modules, builds MEF catalogs over that single
 * file. GetModuleType sorts a file into managed, native or unknown based on the exception, if any,
 * that reading its assembly name raises. CheckModuleExportsInterface opens a short-lived directory
 * catalog to test whether the file's one part exports a given contract. LoadModuleWithMEF composes
 * a caller's object against the file and keeps the container alive on success. The methods share
 * no state, and each reports handled failures by tracing them and returning a failure value rather
 * than throwing.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Reflection;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.SAF.Utilities;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Module helper class providing methods to work with VC modules
    /// </summary>
    public static class VCModuleHelper
    {
        /// <summary>
        /// Method to retrieve the type of a given module
        /// </summary>
        /// <param name="strModulePath">Path to module</param>
        /// <returns>Module type in case other requested infos where found</returns>
        /// <returns>Fail if requested infos where not found</returns>
        public static VCResult<VCModuleTypeEnum> GetModuleType(string strModulePath)
        {
            // A null or empty path is traced as an error and answered with the result's
            // parameterless construction, before any file is touched.
            if (String.IsNullOrEmpty(strModulePath))
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid parameter");
                return new VCResult<VCModuleTypeEnum>();
            }

            // Start from Unknown and failure; the success path and every handler below overwrite
            // both, so the returned pair always matches the branch taken.
            VCModuleTypeEnum moduleType = VCModuleTypeEnum.Unknown;
            bool success = false;
            try
            {
                //To look for a tag inside the assembly, it is sufficient
                //to create the AssemblyName-Object which will throw an exception
                //in case the file is not a valid .NET assembly 
                AssemblyName.GetAssemblyName(strModulePath);

                //We received the AssemblyName-Object without exceptions,
                //so we now, that this module is a managed dll
                moduleType = VCModuleTypeEnum.Managed;
                success = true;
            }
            catch (System.IO.FileNotFoundException)
            {
                // Within the try, a missing file is the only case reported as failure, and the
                // type stays Unknown.
                SLBTracer.Text(SLBTraceLevelProvider.Err(),
                    "Module file not found: {0}",
                    strModulePath);
                moduleType = VCModuleTypeEnum.Unknown;
                success = false;
            }
            catch (System.BadImageFormatException)
            {
                // BadImageFormatException means the file exists but is not a .NET assembly, so any
                // such file, whether a native DLL or not a binary at all, is reported as Native
                // with success.
                moduleType = VCModuleTypeEnum.Native;
                success = true;
            }
            catch (System.IO.FileLoadException)
            {
                // The file was found and read far enough to raise a load error rather than a
                // format error, so it is still counted as Managed with success.
                moduleType = VCModuleTypeEnum.Managed;
                success = true;
            }

            // Exceptions of other types from GetAssemblyName are not caught here and reach the
            // caller instead of a result.
            return new VCResult<VCModuleTypeEnum>(moduleType, success);
        }

        /// <summary>
        /// Returns true only when the file yields exactly one MEF part and that part has an export
        /// whose contract name equals the interface's full name. Missing arguments, a wrong part
        /// count, no matching export and every caught exception all give false.
        /// </summary>
        public static bool CheckModuleExportsInterface(string strModulePath, Type interfaceTypeToCheck)
        {
            if (String.IsNullOrEmpty(strModulePath) || interfaceTypeToCheck == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid parameters");
                return false;
            }

            try
            {
                // The helper's file name is used as the catalog's search pattern, which restricts
                // the scan to that file within its directory.
                var fileHelper = new SUFileHelper(strModulePath, false);
                // The catalog is disposed when the block ends, whether it ends by a return inside
                // it or by an exception.
                using (DirectoryCatalog directoryCatalog = new DirectoryCatalog(fileHelper.GetDirPath(), fileHelper.GetFileName(true)))
                {
                    int numParts = directoryCatalog.Parts.Count();

                    // A module with no exported part or with several is rejected; for example, two
                    // exported classes give numParts 2 and the method returns false.
                    if (numParts != 1)
                    {
                        SLBTracer.Text(SLBTraceLevelProvider.Err(), "Catalog contains a invalid number of parts {0}", numParts);
                        return false;
                    }

                    var catalogExports = directoryCatalog.Parts.ElementAt(0).ExportDefinitions;
                    foreach (ExportDefinition exportDef in catalogExports)
                    {
                        // Contract names are compared by exact, case-sensitive string equality.
                        if (exportDef.ContractName == interfaceTypeToCheck.FullName)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (System.IO.DirectoryNotFoundException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "{0} occured with {1}: {2}", e.GetType().Name, strModulePath, e.ToString());
                return false;
            }
            catch (System.IO.PathTooLongException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "{0} occured with {1}: {2}", e.GetType().Name, strModulePath, e.ToString());
                return false;
            }
            catch (System.UnauthorizedAccessException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "{0} occured with {1}: {2}", e.GetType().Name, strModulePath, e.ToString());
                return false;
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "{0} occured with {1}: {2}", e.GetType().Name, strModulePath, e.ToString());
                return false;
            }
            catch (System.ArgumentNullException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "{0} occured with {1}: {2}", e.GetType().Name, strModulePath, e.ToString());
                return false;
            }
            catch (System.ArgumentException e)
            {
                // This handler comes after ArgumentNullException because that type derives from
                // ArgumentException; in the reverse order the code would not compile.
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "{0} occured with {1}: {2}", e.GetType().Name, strModulePath, e.ToString());
                return false;
            }
            // Reached when the single part has no export with a matching contract name.
            return false;
        }

        /// <summary>
        /// Builds a container over the one module file and satisfies the imports of
        /// compositionTarget from it. Returns false on any handled failure. On success the
        /// container is kept for the target's imports and is not disposed.
        /// </summary>
        public static bool LoadModuleWithMEF(string strModulePath, Object compositionTarget)
        {
            // A null or empty path or a null target is rejected before any catalog is built.
            if (String.IsNullOrEmpty(strModulePath) || compositionTarget == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid parameters");
                return false;
            }

            bool success = false;
            // The helper is created outside the try, so anything it throws bypasses the handlers
            // below.
            var fileHelper = new SUFileHelper(strModulePath, false);
            // The three objects start as null so the finally can tell which ones were constructed
            // before a failure.
            DirectoryCatalog directoryCatalog = null;
            AggregateCatalog catalog = null;
            CompositionContainer container = null;
            try
            {
                // Each step feeds the next: the file's directory catalog goes into an aggregate
                // catalog, and the aggregate catalog backs the container.
                directoryCatalog = new DirectoryCatalog(fileHelper.GetDirPath(), fileHelper.GetFileName(true));
                catalog = new AggregateCatalog();
                catalog.Catalogs.Add(directoryCatalog);
                container = new CompositionContainer(catalog);
                // ComposeParts fills the target's imports from the catalog's parts; a
                // CompositionException here means an import could not be satisfied, and success
                // stays false.
                container.ComposeParts(compositionTarget);
                success = true;
            }
            catch (System.ObjectDisposedException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "{0} occured with {1}: {2}", e.GetType().Name, strModulePath, e.ToString());
                success = false;
            }
            catch (System.NotSupportedException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "{0} occured with {1}: {2}", e.GetType().Name, strModulePath, e.ToString());
                success = false;
            }
            catch (System.IO.DirectoryNotFoundException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "{0} occured with {1}: {2}", e.GetType().Name, strModulePath, e.ToString());
                success = false;
            }
            catch (System.IO.PathTooLongException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "{0} occured with {1}: {2}", e.GetType().Name, strModulePath, e.ToString());
                success = false;
            }
            catch (System.UnauthorizedAccessException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "{0} occured with {1}: {2}", e.GetType().Name, strModulePath, e.ToString());
                success = false;
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "{0} occured with {1}: {2}", e.GetType().Name, strModulePath, e.ToString());
                success = false;
            }
            catch (System.ComponentModel.Composition.CompositionException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "{0} occured with {1}: {2}", e.GetType().Name, strModulePath, e.ToString());
                success = false;
            }
            catch (System.ArgumentNullException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "{0} occured with {1}: {2}", e.GetType().Name, strModulePath, e.ToString());
                success = false;
            }
            catch (System.ArgumentException e)
            {
                // As in the method above, the derived ArgumentNullException handler has to come
                // before this one.
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "{0} occured with {1}: {2}", e.GetType().Name, strModulePath, e.ToString());
                success = false;
            }
            finally
            {
                // After a failure, disposal runs from the outermost object inward (container,
                // aggregate catalog, directory catalog), and each is null-checked because
                // construction can fail partway through. After success they stay alive, since the
                // target's parts and lazy imports belong to the container.
                if (container != null && !success)
                {
                    container.Dispose();
                }

                if (catalog != null && !success)
                {
                    catalog.Dispose();
                }
                
                if (directoryCatalog != null && !success)
                {
                    directoryCatalog.Dispose();
                }
            }

            // Exception types outside the handlers still propagate, but only after the finally has
            // disposed of whatever had been built.
            return success;
        }
    }
}

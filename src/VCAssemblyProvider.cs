/*
 * Loads one managed assembly from a file path and then uses reflection to build objects from it
 * and call its methods by name. LoadAssembly stores the loaded assembly in a field, and
 * CreateInstance and CallStaticFunction read that field, so they fail until a load has succeeded.
 * The CallObjFunction overloads work on any object the caller passes in and do not need a loaded
 * assembly. Each operation returns a bool, reports results through out parameters, and writes
 * every handled failure to the trace at error level instead of throwing.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Security;

using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Each instance is bound to the one path given to its constructor. Exceptions not named in a
    /// method's catch list still propagate to the caller.
    /// </summary>
    public class VCAssemblyProvider : IVCAssemblyProvider
    {
        #region Attributes

        //*****************************************************
        //*   ATTRIBUTES
        //*****************************************************
        private Assembly _assembly;
        /// <summary>
        /// Set once by the constructor and never changed, so a different file needs a new provider
        /// instance.
        /// </summary>
        private string _assemblyPath;

        #endregion

        #region CTOR

        //*****************************************************
        //*   CTOR
        //*****************************************************
        public VCAssemblyProvider(string assemblyPath)
        {
            // The path is only stored here. It is not checked until LoadAssembly runs, so
            // construction succeeds even with a null or blank path.
            _assemblyPath = assemblyPath;
        }

        #endregion

        #region Interface members

        //*****************************************************
        //*   PUBLIC METHODS - IVCAssemblyProvider
        //*****************************************************
        public bool LoadAssembly()
        {
            // A null, empty or whitespace-only path is rejected before LoadFile is called, so that
            // case is traced with its own message and never reaches the catch blocks below.
            if (string.IsNullOrWhiteSpace(_assemblyPath))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "can not load assembly -> empty assembly path");
                return false;
            }

            try
            {
                // Assembly.LoadFile expects a fully qualified path. A relative path such as
                // "plugins\\x.dll" raises ArgumentException, which is caught below and turns into
                // a false return.
                _assembly = Assembly.LoadFile(_assemblyPath);
            }
            catch (ArgumentNullException e)
            {
                // The ArgumentNullException handler must come before the ArgumentException
                // handler, because it derives from ArgumentException and C# rejects a more
                // specific catch placed after its base type.
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", e.Message);
                return false;
            }
            catch (ArgumentException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", e.Message);
                return false;
            }
            catch (System.IO.FileLoadException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "FileLoadException: {0}", e.Message);
                return false;
            }
            catch (System.IO.FileNotFoundException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "FileNotFoundException: {0}", e.Message);
                return false;
            }
            catch (BadImageFormatException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "BadImageFormatException: {0}", e.Message);
                return false;
            }
            // Reached only when LoadFile returned normally, so _assembly now refers to the newly
            // loaded assembly.
            return true;
        }

        /// <summary>
        /// Creates an object of the named type through its public parameterless constructor and
        /// returns it in instance. Assembly.GetType needs the namespace-qualified name, for example
        /// "Ns.Sim.Model" rather than "Model", and returns null instead of throwing when no type
        /// matches.
        /// </summary>
        public bool CreateInstance(string className, out object instance)
        {
            // The out value is cleared first, so every false return leaves instance as null.
            instance = null;

            if (string.IsNullOrWhiteSpace(className))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "can not create instance -> empty classname");
                return false;
            }

            // This guard enforces the call order: LoadAssembly must have succeeded before any type
            // can be looked up.
            if (_assembly == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can not create Instance -> no assembly loaded");
                return false;
            }

            try
            {
                Type type = _assembly.GetType(className);
                // The null check on type avoids a NullReferenceException, which none of the catch
                // blocks would handle. Type.EmptyTypes selects only a constructor that takes no
                // arguments, so a class that has only, for example, a constructor taking an int
                // yields null here.
                ConstructorInfo ctor = type == null ? null : type.GetConstructor(Type.EmptyTypes);

                // A missing class and a missing parameterless constructor both end up here, which
                // is why one message covers both cases.
                if (ctor == null)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "can not create instance -> class or default constructor not found");
                    return false;
                }

                // The empty array matches the zero-parameter constructor selected above. An
                // exception thrown inside that constructor arrives wrapped in
                // TargetInvocationException.
                instance = ctor.Invoke(new object[] { });
            }
            catch (ArgumentNullException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", e.Message);
                return false;
            }
            catch (ArgumentException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", e.Message);
                return false;
            }
            catch (System.IO.FileNotFoundException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "FileNotFoundException: {0}", e.Message);
                return false;
            }
            catch (System.IO.FileLoadException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "FileLoadException: {0}", e.Message);
                return false;
            }
            catch (BadImageFormatException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "BadImageFormatException: {0}", e.Message);
                return false;
            }
            catch (MethodAccessException e)
            {
                // MethodAccessException derives from MemberAccessException, so it has to be listed
                // first to get its own trace message.
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "MethodAccessException: {0}", e.Message);
                return false;
            }
            catch (MemberAccessException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "MemberAccessException: {0}", e.Message);
                return false;
            }
            catch (TargetInvocationException e)
            {
                // Only the wrapper's message is traced here. The exception the constructor
                // actually threw is held in its InnerException.
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "TargetInvocationException: {0}", e.Message);
                return false;
            }
            catch (TargetParameterCountException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "TargetParameterCountException: {0}", e.Message);
                return false;
            }
            catch (NotSupportedException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "NotSupportedException: {0}", e.Message);
                return false;
            }
            catch (SecurityException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "SecurityException: {0}", e.Message);
                return false;
            }
            // True means instance holds the newly created object.
            return true;
        }

        /// <summary>
        /// Looks up a named type in the loaded assembly and calls a public parameterless method on
        /// it with no target object. The method's return value is passed back through
        /// functionResult.
        /// </summary>
        public bool CallStaticFunction(string className, string functionName, out object functionResult)
        {
            functionResult = null;

            if (string.IsNullOrWhiteSpace(className) || string.IsNullOrWhiteSpace(functionName))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can not call static function -> empty className or functionName");
                return false;
            }

            // As in CreateInstance, a successful LoadAssembly is required first.
            if (_assembly == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can not create Instance -> no assembly loaded");
                return false;
            }

            try
            {
                Type type = _assembly.GetType(className);

                if (type == null)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can not call static function -> class not found");
                    return false;
                }

                // Passing Type.EmptyTypes restricts the match to overloads with no parameters. The
                // lookup considers only public methods, whether they are static or instance
                // methods.
                MethodInfo methodInfo = type.GetMethod(functionName, Type.EmptyTypes);

                if (methodInfo == null)
                {
                    // When no matching method exists, this path returns false without writing a
                    // trace entry.
                    return false;
                }

                // Passing a null target works only for static methods. If the match is an instance
                // method, Invoke throws TargetException, which is caught below. A void method
                // returns null here, so a true result with a null functionResult is normal for it.
                functionResult = methodInfo.Invoke(null, null);
            }
            catch (System.Reflection.AmbiguousMatchException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "AmbiguousMatchException: {0}", e.Message);
                return false;
            }
            catch (ArgumentNullException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", e.Message);
                return false;
            }
            catch (ArgumentException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", e.Message);
                return false;
            }

            catch (TargetException e)
            {
                // Thrown by Invoke when the match is an instance method and no object was
                // supplied.
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "TargetException: {0}", e.Message);
                return false;
            }

            catch (TargetInvocationException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "TargetInvocationException: {0}", e.Message);
                return false;
            }
            catch (TargetParameterCountException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "TargetParameterCountException: {0}", e.Message);
                return false;
            }
            catch (MethodAccessException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "MethodAccessException: {0}", e.Message);
                return false;
            }
            catch (System.InvalidOperationException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "InvalidOperationException: {0}", e.Message);
                return false;
            }
            catch (NotSupportedException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "NotSupportedException: {0}", e.Message);
                return false;
            }
            catch (System.IO.FileLoadException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "FileLoadException: {0}", e.Message);
                return false;
            }
            catch (System.IO.FileNotFoundException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "FileNotFoundException: {0}", e.Message);
                return false;
            }
            catch (BadImageFormatException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "BadImageFormatException: {0}", e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Calls a public parameterless method on an existing object, found through the object's
        /// runtime type. This lets it work on objects returned by CreateInstance as well as on any
        /// other object.
        /// </summary>
        public bool CallObjFunction(object obj, string functionName, out object functionResult)
        {
            functionResult = null;

            if (obj == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can not call function -> obj is null");
                return false;
            }

            if (string.IsNullOrWhiteSpace(functionName))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can not call function -> empty functionName");
                return false;
            }

            try
            {
                // GetType() returns the runtime type, so methods declared on a derived class are
                // found even when the variable is typed as a base class or interface.
                MethodInfo methodInfo = obj.GetType().GetMethod(functionName, Type.EmptyTypes);

                if (methodInfo == null)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "can't call function -> can't get method informations");
                    return false;
                }

                // A void method and a method that returns null both leave functionResult null
                // while the call still returns true.
                functionResult = methodInfo.Invoke(obj, null);
            }
            catch (System.Reflection.AmbiguousMatchException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "AmbiguousMatchException: {0}", e.Message);
                return false;
            }
            catch (ArgumentNullException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", e.Message);
                return false;
            }
            catch (ArgumentException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", e.Message);
                return false;
            }
            catch (TargetException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "TargetException: {0}", e.Message);
                return false;
            }

            catch (TargetInvocationException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "TargetInvocationException: {0}", e.Message);
                return false;
            }
            catch (TargetParameterCountException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "TargetParameterCountException: {0}", e.Message);
                return false;
            }
            catch (MethodAccessException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "MethodAccessException: {0}", e.Message);
                return false;
            }
            catch (System.InvalidOperationException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "InvalidOperationException: {0}", e.Message);
                return false;
            }
            catch (NotSupportedException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "NotSupportedException: {0}", e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Calls a public method on obj whose parameter types match parameters.ParametersTypes,
        /// passing parameters.Parameters as the argument values. Because the argument array itself
        /// is passed to Invoke, values that the called method assigns to ref or out parameters
        /// appear in that array afterward.
        /// </summary>
        public bool CallObjFunction(object obj, string functionName, ref IVCFunctionParameters parameters, out object functionResult)
        {
            functionResult = null;

            // Both references are checked together, so a single message covers a missing object
            // and missing parameters.
            if (obj == null || parameters == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "can't call function -> null pointer reference");
                return false;
            }

            if (string.IsNullOrWhiteSpace(functionName))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can not call function -> empty functionName");
                return false;
            }

            try
            {
                // At least one type is required, and the two sequences must have the same length.
                // For example, the types {int, string} with the values {5, "a"} give 2 == 2 and
                // proceed, while the types {int} with no values give 1 != 0 and are rejected.
                // Parameterless methods are served by the other overload.
                if (parameters.ParametersTypes.Count() <= 0
                 || parameters.ParametersTypes.Count() != parameters.Parameters.Count())
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can not call function -> invalid parameter");
                    return false;
                }

                // The lookup matches the exact parameter type sequence. A method declared as
                // (long) is not found when the types are given as {int}.
                MethodInfo methodInfo = obj.GetType().GetMethod(functionName, parameters.ParametersTypes);

                if (methodInfo == null)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "can't call function -> can't get method informations");
                    return false;
                }

                // When a value's type cannot be converted to the declared parameter type, Invoke
                // raises ArgumentException, which is caught below.
                functionResult = methodInfo.Invoke(obj, parameters.Parameters);
            }
            catch (System.Reflection.AmbiguousMatchException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "AmbiguousMatchException: {0}", e.Message);
                return false;
            }
            catch (ArgumentNullException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", e.Message);
                return false;
            }
            catch (ArgumentException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", e.Message);
                return false;
            }
            catch (TargetException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "TargetException: {0}", e.Message);
                return false;
            }

            catch (TargetInvocationException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "TargetInvocationException: {0}", e.Message);
                return false;
            }
            catch (TargetParameterCountException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "TargetParameterCountException: {0}", e.Message);
                return false;
            }
            catch (MethodAccessException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "MethodAccessException: {0}", e.Message);
                return false;
            }
            catch (System.InvalidOperationException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "InvalidOperationException: {0}", e.Message);
                return false;
            }
            catch (NotSupportedException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "NotSupportedException: {0}", e.Message);
                return false;
            }
            catch (System.OverflowException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "OverflowException: {0}", e.Message);
                return false;
            }

            // True means the method ran without throwing, and functionResult holds whatever it
            // returned.
            return true;
        }

        #endregion
    }
}

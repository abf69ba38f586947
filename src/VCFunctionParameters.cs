/*
 * Collects call arguments and their runtime types in two parallel lists, index-aligned after each
 * successful add. An array copy of the arguments is rebuilt on every add so Parameters can be
 * handed out directly, while ParametersTypes builds a fresh array on each read. Ref arguments are
 * recorded with their by-ref type.
 */
using System;
using System.Collections.Generic;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCFunctionParameters : IVCFunctionParameters
    {  
        private List <Type> _paramTypeList = new List<Type>();
        private List<Object> _paramList = new List<Object>();
        private object[] _paramArray = new object[] {};
        /// <summary>
        /// Null is rejected because no type can be taken from it, and nothing is added, so the
        /// lists stay aligned.
        /// </summary>
        public bool AddParameter(Object param)
        {
            if (param == null) return false;

            _paramTypeList.Add(param.GetType());
            _paramList.Add(param);
            _paramArray = _paramList.ToArray(); // may be really inefficient

            return true;
        }              

        public bool AddRefParameter(Object param)
        {
            if (param == null) return false;

            try
            {   // if this fails, we just ignore this parameter.
                // For an int argument the recorded type becomes Int32&, the form reflection
                // expects for ref parameters; on failure the method returns before touching the
                // value list, keeping both lists aligned.
                _paramTypeList.Add(param.GetType().MakeByRefType());
            }
            catch (NotSupportedException nse)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "NotSupportedException: {0}", nse.Message);
                return false;
            }
            catch (TypeLoadException tle)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "TypeLoadException: {0}", tle.Message);
                return false;
            }

            _paramList.Add(param);
            _paramArray = _paramList.ToArray();

            return true;
        }

        public void Clear()
        {
            _paramTypeList.Clear();
            _paramList.Clear();
            _paramArray = new object[]{};
        }

        public Object[] Parameters
        {
            get => _paramArray;
            // The setter replaces only the array and leaves the type and value lists unchanged; a
            // later add rebuilds the array from the value list and drops the assigned one.
            set => _paramArray = value;
        }

        public Type[] ParametersTypes
        {
            get => _paramTypeList.ToArray();
        }
    }
}

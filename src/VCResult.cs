using System.Globalization;
using System.Runtime.Serialization;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Class which serves as a read operation result.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [DataContract(Namespace = "http://vmx.example/datacontracts",
        Name = "IVCResultOf{0}")]
    public class VCResult<T> : IVCResult<T>
    {
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [DataMember]
        public T Value { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this VCResult<T> succeeded.
        /// </summary>
        /// <value>
        /// <c>true</c> if succeeded; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool Succeeded { get; private set; }

        /// <summary>
        /// Value keeps default(T); Succeeded is set false explicitly so a parameterless instance
        /// always reports failure.
        /// </summary>
        public VCResult()
        {
            Succeeded = false;
        }

        /// <summary>
        /// Succeeded does not depend on Value; a call that completed can still carry a false or
        /// default value.
        /// </summary>
        public VCResult(T value, bool succeeded)
        {
            Value = value;
            Succeeded = succeeded;
        }

        /// <summary>
        /// A null Value, as in a default or failed result, leaves its text and type name empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "VCResult: Value={0}, Type={1}, Result={2}",
                Value?.ToString(),
                Value?.GetType().Name,
                Succeeded.ToString());
        }
    }
}

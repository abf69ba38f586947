using System;
using System.Globalization;
using Siemens.VirtualCommisioning.Utilities.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>	
    /// Class which serves as a read operation result. 	
    /// </summary>
    /// <typeparam name="T"></typeparam>	
    public class VCByteResult<T> : VCResult<T>, IVCByteResult<T>
    {
        /// <summary>	
        /// Gets or sets the number of bytes used.	
        /// </summary>	
        /// <value>	
        /// The number of bytes used.	
        /// </value>	
        public uint BytesUsed { get; private set; }

        /// <summary>
        /// Leaves Value at default(T) and Succeeded false through the base constructor, so a
        /// default instance reads as a failed result with zero bytes.
        /// </summary>
        public VCByteResult()
        {
            BytesUsed = 0;
        }

        /// <summary>
        /// bytesUsed is stored as given and is not checked against the size of Value.
        /// </summary>
        public VCByteResult(T value, uint bytesUsed, bool succeeded)
            : base(value, succeeded)
        {
            this.BytesUsed = bytesUsed;
        }

        /// <summary>
        /// A null Value, as in a default or failed result, leaves its text and type name empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "VCByteResult: Value={0}, BytesUsed={1}, Type={2}, Result={3}",
                Value?.ToString(),
                BytesUsed.ToString(),
                Value?.GetType().Name,
                Succeeded.ToString());
        }
    }
}

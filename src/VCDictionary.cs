using System.Globalization;
using System.Text;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Dictionary whose ToString lists every pair, for logging contents.
    /// </summary>
    public class VCDictionary<TKey, TValue>
        : System.Collections.Generic.Dictionary <TKey, TValue>
    {
        // This is quite usefull. Also useful if property setters or getters are asynchronous for logging and 
        // toubleshooting.
        public override string ToString()
        {
            StringBuilder allContent = new StringBuilder();

            foreach (System.Collections.Generic.KeyValuePair<TKey, TValue> cp in this)
            {
                // Keys cannot be null in a Dictionary, but values can, so only the value uses a
                // null-conditional call; a null value prints as empty.
                allContent.Append(string.Format(CultureInfo.InvariantCulture, "Key={0}, Value={1} ", cp.Key.ToString(), cp.Value?.ToString()));
            }

            return allContent.ToString();
        }
    }
}

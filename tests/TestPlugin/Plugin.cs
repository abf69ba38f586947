/*
 * Gives tests a small MEF-exported plug-in and a calculator whose static, instance and
 * ref-parameter methods return fixed, easily checked values.
 */
using System.ComponentModel.Composition;

namespace TestPlugin
{
    public interface IPlugin
    {
        string Name { get; }
    }

    [Export(typeof(IPlugin))]
    public class Plugin : IPlugin
    {
        public string Name
        {
            get { return "plug-in"; }
        }
    }

    public class Calculator
    {
        public static string Version()
        {
            return "1.0";
        }

        public int Answer()
        {
            return 42;
        }

        public int Add(int a, int b)
        {
            return a + b;
        }

        /// <summary>
        /// Changes the caller's variable in place through ref, so 5 becomes 10.
        /// </summary>
        public void Double(ref int value)
        {
            value *= 2;
        }
    }
}

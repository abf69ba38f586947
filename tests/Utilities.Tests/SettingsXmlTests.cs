/*
 * Checks the settings XML readers and helpers on files, strings and XmlReader input, each
 * validated against a schema. It also saves an object through VCXmlFileDataSerializer and reads it
 * back. A type, and for some helpers a schema name, selects the schema, and a document that breaks
 * it is refused. Item callbacks return bool, and a single false makes the whole read false. xUnit
 * creates a new instance per test, so each test gets its own temporary directory, which Dispose
 * removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Siemens.VirtualCommisioning.Utilities;
using Xunit;

namespace Utilities.Tests
{
    public class SettingsXmlTests : IDisposable
    {
        /// <summary>
        /// A valid document: two Item elements whose values 1 and 2 the tests sum and index.
        /// </summary>
        internal const string Settings =
            "<Settings xmlns=\"http://www.siemens.example/840evo.xsd\">" +
            "<Item name=\"a\" value=\"1\" /><Item name=\"b\" value=\"2\" /></Settings>";
        /// <summary>
        /// Same shape as the valid document, but the value "x" breaks the schema, so every reader
        /// must treat it as invalid.
        /// </summary>
        private const string BrokenSettings =
            "<Settings xmlns=\"http://www.siemens.example/840evo.xsd\"><Item name=\"a\" value=\"x\" /></Settings>";

        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public SettingsXmlTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Every call overwrites the same file, so a test holds only one settings document at a
        /// time.
        /// </summary>
        private string WriteSettings(string content)
        {
            string path = Path.Combine(_dir, "settings.xml");
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void ReadItemsFromAFileCheckedAgainstItsSchema()
        {
            string path = WriteSettings(Settings);
            var names = new List<string>();
            Assert.True(new VCSettingXmlReader().ReadXPathItemsFromFile(path, "Settings/Item", typeof(SettingsXmlTests),
                item => { names.Add(item.GetAttribute("name", "")); return true; }));
            Assert.Equal(new[] { "a", "b" }, names);

            int visited = 0;
            Assert.False(new VCSettingXmlReader().ReadXPathItemsFromFile(path, "/Settings//Item", typeof(SettingsXmlTests),
                item => ++visited == 2));
            Assert.Equal(2, visited);

            var helper = new VCSettingXmlFileHelper(path, typeof(SettingsXmlTests));
            Assert.True(helper.IsValid());
            // XPath indices start at 1, so Item[2] is the second item, with value "2".
            Assert.Equal("2", helper.SelectSingleNode("Settings/Item[2]").Value.GetAttribute("value", ""));
        }

        [Fact]
        public void FileReadRefusals()
        {
            var reader = new VCSettingXmlReader();
            Func<System.Xml.XPath.XPathNavigator, bool> any = item => true;
            string valid = WriteSettings(Settings);
            // A null callback, an empty or missing path, or a type such as string that selects no
            // usable schema all make the read fail.
            Assert.False(reader.ReadXPathItemsFromFile(valid, "Settings/Item", typeof(SettingsXmlTests), null));
            Assert.False(reader.ReadXPathItemsFromFile("", "Settings/Item", typeof(SettingsXmlTests), any));
            Assert.False(reader.ReadXPathItemsFromFile(Path.Combine(_dir, "missing.xml"), "Settings/Item", typeof(SettingsXmlTests), any));
            Assert.False(reader.ReadXPathItemsFromFile(valid, "Settings/Item", typeof(string), any));

            string broken = WriteSettings(BrokenSettings);
            Assert.False(reader.ReadXPathItemsFromFile(broken, "Settings/Item", typeof(SettingsXmlTests), any));
            var helper = new VCSettingXmlFileHelper(broken, typeof(SettingsXmlTests));
            Assert.False(helper.IsValid());
            // An invalid document gives null from Select instead of a node list.
            Assert.Null(helper.Select("Settings/Item").Value);

            string malformed = WriteSettings("<Settings");
            // Unterminated markup fails the same way as a schema violation.
            Assert.False(reader.ReadXPathItemsFromFile(malformed, "Settings/Item", typeof(SettingsXmlTests), any));
        }

        [Fact]
        public void ReadItemsFromAString()
        {
            int sum = 0;
            Assert.True(new VCSettingXmlReader().ReadXPathItemsFromXmlString(Settings, "Settings/Item",
                item => { sum += int.Parse(item.GetAttribute("value", "")); return true; }));
            // The attribute values 1 and 2 are parsed and summed to 3.
            Assert.Equal(3, sum);

            var helper = new VCSettingXmlStringHelper(Settings);
            Assert.True(helper.IsValid());
            Assert.Equal(2, helper.Select("Settings/Item").Value.Count);
            Assert.Equal("a", helper.SelectSingleNode("Settings/Item").Value.GetAttribute("name", ""));
        }

        [Fact]
        public void StringReadRefusals()
        {
            var reader = new VCSettingXmlReader();
            Assert.False(reader.ReadXPathItemsFromXmlString("", "Settings/Item", item => true));
            Assert.False(reader.ReadXPathItemsFromXmlString("<Settings", "Settings/Item", item => true));
            Assert.False(reader.ReadXPathItemsFromXmlString(Settings, "Settings/Item", null));
            Assert.False(new VCSettingXmlStringHelper("").IsValid());
            // Malformed XML gives a null node rather than throwing.
            Assert.Null(new VCSettingXmlStringHelper("<a").SelectSingleNode("a").Value);
        }

        [Fact]
        public void ReadItemsFromAnXmlReader()
        {
            using (var xml = XmlReader.Create(new StringReader(Settings)))
            {
                // Here the schema is named explicitly. With "other.xsd" the same valid document is
                // refused.
                var helper = new VCSettingXmlReaderHelper(xml, typeof(SettingsXmlTests), "settings.xsd");
                Assert.True(helper.IsValid());
                Assert.Equal(2, helper.Select("Settings/Item").Value.Count);
                Assert.Equal("b", helper.SelectSingleNode("Settings/Item[2]").Value.GetAttribute("name", ""));
            }

            using (var xml = XmlReader.Create(new StringReader(BrokenSettings)))
            {
                var helper = new VCSettingXmlReaderHelper(xml, typeof(SettingsXmlTests), "settings.xsd");
                Assert.False(helper.IsValid());
                Assert.Null(helper.Select("Settings/Item").Value);
            }

            // A null reader makes IsValid false.
            Assert.False(new VCSettingXmlReaderHelper(null, typeof(SettingsXmlTests), "settings.xsd").IsValid());
            using (var xml = XmlReader.Create(new StringReader(Settings)))
            {
                Assert.False(new VCSettingXmlReaderHelper(xml, typeof(SettingsXmlTests), "other.xsd").IsValid());
            }
        }
    }

    /// <summary>
    /// Plain data class with a string and an int property, serialized by the tests below.
    /// </summary>
    public class Machine
    {
        public string Name { get; set; }
        public int Axes { get; set; }
    }

    public class XmlFileDataSerializerTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public XmlFileDataSerializerTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void SavedObjectIsReadBack()
        {
            string path = Path.Combine(_dir, "machine.xml");
            var writer = new VCXmlFileDataSerializer<Machine>(path, typeof(Machine))
            {
                SerializationObj = new Machine { Name = "Mill", Axes = 5 }
            };
            // SaveData writes the object to the path, and reading it straight back must also
            // succeed.
            Assert.True(writer.SaveData());
            Assert.True(writer.ReadData());

            var reader = new VCXmlFileDataSerializer<Machine>(path, typeof(Machine));
            // A fresh serializer on the saved file finds it valid and restores both properties.
            Assert.True(reader.IsValid());
            Assert.True(reader.ReadData());
            Assert.Equal("Mill", reader.SerializationObj.Name);
            Assert.Equal(5, reader.SerializationObj.Axes);

            // The constructor that also takes a schema name reads the same file.
            var named = new VCXmlFileDataSerializer<Machine>(path, "machine.xsd", typeof(Machine));
            Assert.True(named.ReadData());
            Assert.Equal(5, named.SerializationObj.Axes);
        }

        [Fact]
        public void FileThatBreaksItsSchemaIsNotRead()
        {
            string path = Path.Combine(_dir, "machine.xml");
            // Axes holds text instead of a number, so the file is not valid and cannot be read.
            File.WriteAllText(path, "<Machine><Name>Lathe</Name><Axes>two</Axes></Machine>");
            var previous = new Machine { Name = "Mill" };
            var reader = new VCXmlFileDataSerializer<Machine>(path, typeof(Machine)) { SerializationObj = previous };
            Assert.False(reader.IsValid());
            Assert.False(reader.ReadData());
            // A failed read leaves the existing object in place, neither replaced nor set to null.
            Assert.Same(previous, reader.SerializationObj);

            var missing = new VCXmlFileDataSerializer<Machine>(Path.Combine(_dir, "none.xml"), typeof(Machine));
            Assert.False(missing.ReadData());
        }

        [Fact]
        public void BlankPathOrSchemaNameFails()
        {
            // A blank path makes both save and read fail.
            var noPath = new VCXmlFileDataSerializer<Machine>(" ", typeof(Machine)) { SerializationObj = new Machine() };
            Assert.False(noPath.SaveData());
            Assert.False(noPath.ReadData());
            // An empty schema name makes save and validation fail, even with a usable path.
            var noXsd = new VCXmlFileDataSerializer<Machine>(Path.Combine(_dir, "machine.xml"), "", typeof(Machine));
            Assert.False(noXsd.SaveData());
            Assert.False(noXsd.IsValid());
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Peltania.Electronics
{
    /// <summary>
    /// The root of a component catalogue (definitions.xml, *.fpm and PDKDefinitions.xml): its
    /// categories, units, attributes and components, with lookup dictionaries by name that the
    /// CircuitManager fills after loading.
    /// </summary>
    public class Definitions
    {
        /// <summary>
        /// Taken while a catalogue file is read or written.
        /// </summary>
        public static readonly object OPENLOCK = new object();

        /// <summary>
        /// The lists start empty, so a file that omits one still loads.
        /// </summary>
        public Definitions()
        {
            this.Categories = new List<Category>();
            this.Uoms = new List<Uom>();
            this.Attributes = new List<Attribute>();
            this.Components = new List<ElectronicObject>();
        }

        public List<Category> Categories { get; set; }

        public List<Uom> Uoms { get; set; }

        public List<Attribute> Attributes { get; set; }

        public List<ElectronicObject> Components { get; set; }

        [XmlIgnore]
        public Dictionary<string, Uom> UomCollection { get; set; }

        [XmlIgnore]
        public Dictionary<string, Attribute> AttributeCollection { get; set; }

        [XmlIgnore]
        public Dictionary<string, ElectronicObject> ElectronicObjectCollection { get; set; }

        /// <summary>
        /// Reads a catalogue file.
        /// </summary>
        public static Definitions LoadFromFile(string fileName)
        {
            lock (OPENLOCK)
            {
                using (FileStream stream = File.OpenRead(fileName))
                {
                    return (Definitions)new XmlSerializer(typeof(Definitions)).Deserialize(stream);
                }
            }
        }
    }
}

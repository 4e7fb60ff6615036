/*
 * Writes the user parts catalogue XML. CreatePDKDefinitions creates an empty
 * PDKlib/User/PDKDefinitions.xml with a Version attribute, CheckXmlVersion compares that attribute
 * with an expected value, and MigratePDKDefinitions rebuilds the file from loaded Definitions.
 * Rebuilding recreates the empty file, adds every category, then passes each component through
 * RecreatePDKItem into PDKXmlWriter. PDKXmlWriter builds one ElectronicObject element, appends it
 * under Components and saves the whole document. CreatePDKDefinitions, CheckXmlVersion and
 * MigratePDKDefinitions access the file under Definitions.OPENLOCK.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Numerics;
using System.IO;
using System.Xml.Linq;

namespace Peltania.Electronics
{
    public class XMLWriterHelper
    {
        /// <summary>
        /// Stamped into the Version attribute of each newly created definitions file.
        /// </summary>
        public const string PDKXmlVersion = "1.6";

        /// <summary>
        /// Builds a Category element with a Name child for an XmlDocument; the caller attaches it
        /// to the tree.
        /// </summary>
        static XmlElement CreatePDKCategory(string category, XmlDocument doc)
        {
            XmlElement cat = doc.CreateElement("Category");
            XmlElement catName = doc.CreateElement("Name");
            catName.InnerText = category;
            cat.AppendChild(catName);
            return cat;
        }

        /// <summary>
        /// Re-emits a component read from an older file. Exactly two attributes mean a rectangle,
        /// width then length. Any other count is read as round, taking the diameter from the first
        /// attribute, so at least one attribute must exist.
        /// </summary>
        public static void RecreatePDKItem(PDKItem component, XDocument xDoc, string PDKDefinitionFile)
        {
            bool isRect;
            double width, length, diameter;

            string url = string.Empty;
            string engineer = string.Empty;
            string description = string.Empty;
            string gerber = string.Empty;
            // Fallback creation date: the current time in the short general format.
            string dateCreated = DateTime.Now.ToString("g");

            if (component.Attributes.Count == 2)
            {
                isRect = true;
                // Attribute values are complex, so their magnitude is stored; a value of 0.002 +
                // 0i gives 0.002.
                width = Complex.Abs(component.Attributes[0].Value);
                length = Complex.Abs(component.Attributes[1].Value);
                diameter = 0;
            }
            else
            {
                isRect = false;
                width = 0;
                length = 0;
                diameter = Complex.Abs(component.Attributes[0].Value);
            }

            // Null optional fields become empty strings, so each still produces an element.
            if (component.URL != null)
            {
                url = component.URL;
            }
            if (component.Engineer != null)
            {
                engineer = component.Engineer;
            }
            if (component.Description != null)
            {

                description = component.Description;
            }
            if (component.GerberFile != null)
            {
                gerber = component.GerberFile;
            }

            if (component.DateCreated != null)
            {
                dateCreated = component.DateCreated;
            }
            else
            {
                // The fallback date is also written back to the component object, not only to the
                // XML.
                component.DateCreated = dateCreated;
            }
            // Block size is fixed at 36 by 36, and the port count is the number of node
            // directions. Symbol is passed for both the graphic and the icon, so the stored Icon
            // is not carried over.
            XMLWriterHelper.PDKXmlWriter(xDoc, component.Guid, 36, 36, PDKDefinitionFile, component.FileName, component.NodeDirections.Count,
                                            component.Name, component.Category.Name, component.Symbol, component.Symbol, component.NodeDirections.ToArray(),
                                            isRect, width, length, diameter, url, engineer, description, gerber, dateCreated);
        }

        /// <summary>
        /// Creates PDKlib and PDKlib/User under the given base folder, where CreateDirectory does
        /// nothing if they already exist. It then writes a fresh definitions file there, replacing
        /// any existing one.
        /// </summary>
        public static void CreatePDKDefinitions(string entryAssembly)
        {
            string pdkLibPath = Path.Combine(entryAssembly, "PDKlib");
            System.IO.Directory.CreateDirectory(pdkLibPath);
            string pdkCustomLibPath = Path.Combine(pdkLibPath, "User");
            System.IO.Directory.CreateDirectory(pdkCustomLibPath);
            XmlDocument XMLDoc = new XmlDocument();

            lock (Definitions.OPENLOCK)
            {
                XmlTextWriter myXmlTextWriter = new XmlTextWriter(Path.Combine(pdkCustomLibPath, "PDKDefinitions.xml"), null);
                myXmlTextWriter.Formatting = Formatting.Indented;
                XmlDeclaration xmldecl;
                xmldecl = XMLDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                // The document is still empty, so root is null and InsertBefore places the
                // declaration as the only, and therefore first, child.
                XmlElement root = XMLDoc.DocumentElement;
                XMLDoc.InsertBefore(xmldecl, root);

                // The Definitions root holds the xsi and xsd namespace declarations and the
                // version. Categories must come before Components because MigratePDKDefinitions
                // reaches Categories as the root's first child.
                XmlNode definitionsNode = XMLDoc.CreateNode(XmlNodeType.Element, "Definitions", "");
                XmlAttribute xsi_xmlns = XMLDoc.CreateAttribute("xmlns:xsi");
                xsi_xmlns.InnerText = "http://www.w3.org/2001/XMLSchema-instance";
                XmlAttribute xsd_xmlns = XMLDoc.CreateAttribute("xmlns:xsd");
                xsd_xmlns.InnerText = "http://www.w3.org/2001/XMLSchema";
                XmlAttribute verAtt = XMLDoc.CreateAttribute("Version");
                verAtt.InnerText = PDKXmlVersion;
                definitionsNode.Attributes.Append(xsi_xmlns);
                definitionsNode.Attributes.Append(xsd_xmlns);
                definitionsNode.Attributes.Append(verAtt);

                XMLDoc.AppendChild(definitionsNode);
                XmlElement categories = XMLDoc.CreateElement("Categories");
                definitionsNode.AppendChild(categories);
                XmlElement components = XMLDoc.CreateElement("Components");
                definitionsNode.AppendChild(components);
                // Disposing the writer closes the file so it can be loaded immediately afterwards.
                using (myXmlTextWriter)
                {
                    XMLDoc.Save(myXmlTextWriter);
                }
            }
        }

        /// <summary>
        /// Reads the same PDKlib/User/PDKDefinitions.xml path under the base folder; if the file is
        /// missing, Load throws outside the try.
        /// </summary>
        public static bool CheckXmlVersion(string entryAssembly, string trueVersion)
        {
            string pdkLocation = Path.Combine(entryAssembly, "PDKlib");
            pdkLocation = Path.Combine(pdkLocation, "User");
            pdkLocation = Path.Combine(pdkLocation, "PDKDefinitions.xml");

            XmlDocument doc = new XmlDocument();
            lock (Definitions.OPENLOCK)
            {
                doc.Load(pdkLocation);
            }

            // After the XML declaration, the root Definitions element is the last child.
            XmlNode node = doc.LastChild;
            try
            {
                if (node.Attributes["Version"].Value == trueVersion)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                // Any exception while reading the attribute, such as a missing Version attribute,
                // returns true.
                return true;
            }
        }

        /// <summary>
        /// Replaces the file with a current-version one holding the same categories and components.
        /// The whole rebuild runs under OPENLOCK, and the nested lock taken by CreatePDKDefinitions
        /// is re-entered on the same thread rather than blocking.
        /// </summary>
        public static void MigratePDKDefinitions(string entryAssembly, Definitions pdkDefinitions)
        {
            string pdkLocation = Path.Combine(entryAssembly, "PDKlib");
            pdkLocation = Path.Combine(pdkLocation, "User");
            pdkLocation = Path.Combine(pdkLocation, "PDKDefinitions.xml");
            lock (Definitions.OPENLOCK)
            {
                // The old file is deleted first, so the data must already be loaded into
                // pdkDefinitions; a failure after this point leaves the file only partly rebuilt.
                System.IO.File.Delete(pdkLocation);
                CreatePDKDefinitions(entryAssembly);
                XmlDocument XMLDoc = new XmlDocument();
                XMLDoc.Load(pdkLocation);
                XmlTextWriter myXmlTextWriter = new XmlTextWriter(pdkLocation, null);
                myXmlTextWriter.Formatting = Formatting.Indented;
                using (myXmlTextWriter)
                {
                    foreach (Category cat in pdkDefinitions.Categories)
                    {
                        // LastChild is the Definitions root and its FirstChild is Categories, as
                        // CreatePDKDefinitions built it.
                        XMLDoc.LastChild.FirstChild.AppendChild(CreatePDKCategory(cat.Name.ToString(), XMLDoc));
                    }
                    XMLDoc.Save(myXmlTextWriter);
                }
                // Reloaded as an XDocument after the categories are saved. Each RecreatePDKItem
                // call appends one component and saves the whole file again, so N components mean
                // N saves.
                XDocument xDoc = XDocument.Load(pdkLocation);
                foreach (ElectronicObject component in pdkDefinitions.Components)
                {
                    // Every component must be a PDKItem for this cast to succeed.
                    XMLWriterHelper.RecreatePDKItem((PDKItem)component, xDoc, pdkLocation);
                }
            }
        }

        //To write the custome PDK item into xml format
        public static void PDKXmlWriter(XDocument xDoc, Guid guid, int blockWidth, int blockHeight, string xmlpath, string saveModelPath, int portNumber, string customName, string category, string graphicPath, string iconPath, double[] nodeDirections, bool isRectangular, double width, double length, double diameter, string url, string engineerName, string description, string gerberPath, string dateCreated)
        {
            // Directions become invariant text, which the XML serializer reads back.
            string[] directionTexts = Array.ConvertAll(nodeDirections, item => item.ToString(CultureInfo.InvariantCulture));

            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            // The xsi:type of PDKItem lets XmlSerializer read the element back as PDKItem rather
            // than the declared ElectronicObject. Name and Abbreviation both receive customName.
            // Value, Variables, the DB Format, Impedance and the frequency range get fixed
            // defaults.
            XElement componentElement = new XElement("ElectronicObject",
            new XAttribute(xsi + "type", "PDKItem"),
            new XElement("Guid", guid),
            new XElement("Name", customName),
            new XElement("Abbreviation", customName),
            new XElement("BlockWidth", blockWidth),
            new XElement("BlockHeight", blockHeight),
            new XElement("Category",
                  new XElement("Name", category)),
            new XElement("Value", 0),
            new XElement("Icon", iconPath),
            new XElement("Symbol", graphicPath),
            new XElement("NodeDirections", from x in directionTexts
                                           select new XElement("double", x)),
            new XElement("Variables"),
            new XElement("FileName", saveModelPath),
            new XElement("URL", url),
            new XElement("Engineer", engineerName),
            new XElement("Description", description),
            new XElement("GerberFile", gerberPath),
            new XElement("DateCreated", dateCreated),
            new XElement("Format", "DB"),
            new XElement("Ports", portNumber),
            new XElement("Impedance", "0"),
            new XElement("MinFrequency", "0"),
            new XElement("MaxFrequency", "0")
                    );
            // Rectangular parts get Width and Length attributes, others a single Diameter, each
            // storing the number in both Expression and Value, in metres. RecreatePDKItem reads
            // two attributes back as a rectangle.
            if (isRectangular)
            {
                XElement attributes = new XElement("Attributes",
                                        new XElement("Attribute",
                                            new XElement("Name", "Width"),
                                            new XElement("Expression", width),
                                            new XElement("Value", width),
                                            new XElement("Uom",
                                                new XElement("Name", "Meter"),
                                                new XElement("Unit", "m")
                                                        )
                                                    ),
                                        new XElement("Attribute",
                                            new XElement("Name", "Length"),
                                            new XElement("Expression", length),
                                            new XElement("Value", length),
                                            new XElement("Uom",
                                                new XElement("Name", "Meter"),
                                                new XElement("Unit", "m")
                                                        )
                                                    )
                                                    );
                componentElement.Add(attributes);
            }
            else
            {
                XElement attributes = new XElement("Attributes",
                                        new XElement("Attribute",
                                            new XElement("Name", "Diameter"),
                                            new XElement("Expression", diameter),
                                            new XElement("Value", diameter),
                                            new XElement("Uom",
                                                new XElement("Name", "Meter"),
                                                new XElement("Unit", "m")
                                                        )
                                                    ));
                componentElement.Add(attributes);
            }

            // The Definitions/Components path must exist in xDoc, or Element returns null and Add
            // throws. The full document is then written to xmlpath, including pending changes such
            // as a new category added by Package.
            xDoc.Element("Definitions").
                 Element("Components").Add(componentElement);
            xDoc.Save(xmlpath);
        }

    }
}

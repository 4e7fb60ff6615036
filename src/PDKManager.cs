/*
 * Manages a user catalogue of packaged parts. The catalogue is an XML definitions file under the
 * local application data folder, and model and Gerber files are copied beside it. Validate checks
 * a PDKItem before packaging and posts a warning to the diagram. Package copies or exports the
 * Touchstone model, copies the Gerber file, adds the category if it is new, and appends the part
 * through XMLWriterHelper.PDKXmlWriter. DeleteSymbol removes the part, removes its category when
 * that category is left empty, and deletes its model file when no other entry uses it. Lookups
 * read the catalogue through a CircuitManager that Package and DeleteSymbol replace after each
 * write, so calls made in sequence see each other's changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Peltania.Electronics
{
    public class PDKManager
    {
        // Variables
        public static string LOCATION = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                                                + Path.DirectorySeparatorChar + "Peltania" + Path.DirectorySeparatorChar
                                                + "PDKlib" + Path.DirectorySeparatorChar
                                                + "User" + Path.DirectorySeparatorChar;

        /// <summary>
        /// FILE_NAME is LOCATION followed by PDKDefinitions.xml. Package and DeleteSymbol load and
        /// save the catalogue there, and copied model and Gerber files go into LOCATION itself.
        /// </summary>
        public static string FILE_NAME = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                                                + Path.DirectorySeparatorChar + "Peltania" + Path.DirectorySeparatorChar
                                                + "PDKlib" + Path.DirectorySeparatorChar
                                                + "User" + Path.DirectorySeparatorChar
                                                + "PDKDefinitions.xml";
        /// <summary>
        /// Only PdkDefinitions is read from it, by the name, model and Gerber lookups.
        /// </summary>
        private CircuitManager manager;
        /// <summary>
        /// Receives Info and Warning messages and, for generated models, does the validation and
        /// the Touchstone export.
        /// </summary>
        private HFDiagram diagram;

        // Accessors
        public HFDiagram Diagram
        {
            get
            {
                return diagram;
            }
        }

        // Constructors
        public PDKManager(HFDiagram diagram)
        {
            this.diagram = diagram;
            // A fresh CircuitManager is what supplies PdkDefinitions; Package and DeleteSymbol
            // rebuild it after saving, so lookups see the catalogue as last written.
            this.manager = new CircuitManager();
        }

        // methods
        private bool ContainsModel(string fileName)
        {
            // Compares against the stored FileName, which Package writes as the library
            // destination path, so callers pass that path. Every catalogue component is cast to
            // PDKItem, so a component of any other type throws InvalidCastException.
            foreach (var com in manager.PdkDefinitions.Components)
            {
                if (((PDKItem)com).FileName == fileName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same scan as ContainsModel but on GerberFile; Package only calls it when the item has a
        /// Gerber path.
        /// </summary>
        private bool ContainsGerber(string gerberName)
        {
            foreach (var com in manager.PdkDefinitions.Components)
            {
                if (((PDKItem)com).GerberFile == gerberName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when a problem is found, not when the item is valid. Checks run in order
        /// (symbol name, duplicate, category, file name, extension), and the first failure returns
        /// at once, so only one warning key is posted.
        /// </summary>
        public bool Validate(PDKItem item)
        {
            bool hasProblem = false;
            string message = string.Empty;
            try
            {
                #region Model Name
                //Name - Not there for New PDKSymbol
                if (string.IsNullOrWhiteSpace(item.Abbreviation))
                {
                    hasProblem = true;
                    message += "MissingPDKSymbol";
                    return hasProblem;
                }
                else
                {
                    // Matches item.Abbreviation against the stored Name. PDKXmlWriter writes the
                    // same text to both Name and Abbreviation, so this finds an earlier package of
                    // the same symbol.
                    foreach (var component in manager.PdkDefinitions.Components)
                    {
                        if (component.Name == item.Abbreviation)
                        {
                            hasProblem = true;
                            message += "PDKSymbolExist";
                            return hasProblem;
                        }
                    }
                }
                #endregion

                #region Category
                //Category - Can add own category
                if (string.IsNullOrWhiteSpace(item.Category.Name))
                {
                    hasProblem = true;
                    message += "MissingCategory";
                    return hasProblem;
                }
                #endregion

                #region FileName
                //File - s1p, s2p, s3p check
                if (string.IsNullOrWhiteSpace(item.FileName))
                {
                    hasProblem = true;
                    message += "MissingSnP";
                    return hasProblem;
                }
                else
                {
                    string extension = Path.GetExtension(item.FileName);
                    // The extension must match the port count. With Ports 2 the expected extension
                    // is .s2p, so amp.S2P passes after lowercasing while amp.s3p gives
                    // IncompatibleSnP.
                    string expectedExtension = ".s" + item.Ports + "p";
                    if (!extension.ToLower().Equals(expectedExtension.ToLower()))
                    {
                        hasProblem = true;
                        message += "IncompatibleSnP";
                        return hasProblem;
                    }
                }
                #endregion
                return hasProblem;
            }
            finally
            {
                // Runs on every exit and posts the warning of the check that failed, if any.
                if (message != string.Empty)
                {
                    diagram.Messages.Add(new Message(MessageType.Warning, message));
                }
            }
        }

        /// <summary>
        /// Returns false only when a generated model fails diagram validation, and that happens
        /// before any file is written. Every other path returns true, and I/O or XML errors surface
        /// as exceptions. isRect chooses whether width and length or diameter become the part's
        /// Attributes.
        /// </summary>
        public bool Package(PDKItem item, bool isGenerated, bool isRect, double width, double length, double diameter)
        {
            bool validation = true;
            diagram.Messages.Add(new Message(MessageType.Info, "Packaging item..."));

            #region Copy Touchstone
            // The model keeps its file name but moves into LOCATION; a source ...\amp.s2p becomes
            // LOCATION + amp.s2p, and that destination is what the catalogue stores.
            string modelFile = LOCATION + Path.GetFileName(item.FileName);
            if (isGenerated)
            {
                // Both checks run before HasError is read, so an error from either one stops
                // packaging before the Touchstone export.
                diagram.Validate();
                diagram.ValidateSnPExport();
                if (diagram.HasError)
                {
                    return false;
                }
                diagram.ExportTouchstone(TouchstoneFormat.DB, modelFile);
            }
            else
            {
                // The copy is made only when no entry already references this destination.
                // File.Copy is called without overwrite, so it throws IOException when the
                // destination file already exists on disk.
                if (!ContainsModel(modelFile))
                {
                    File.Copy(item.FileName, modelFile);
                }
            }
            #endregion

            #region Copy GERBER
            string gerberFile = LOCATION + Path.GetFileName(item.GerberFile);
            // Stored entries hold destination paths, so the destination is what is looked up; a
            // file that no entry holds is left over from a deleted part and is replaced.
            if (!string.IsNullOrEmpty(item.GerberFile) && !ContainsGerber(gerberFile))
            {
                File.Copy(item.GerberFile, gerberFile, true);
            }
            #endregion

            #region Add Category
            // The category is added to this in-memory document only. It reaches disk when
            // PDKXmlWriter saves the same document together with the new component.
            XDocument XMLDoc = XDocument.Load(FILE_NAME);
            bool create = true;
            // Scans every category without stopping at a match; one equal name is enough to skip
            // creation.
            foreach (XElement cat in XMLDoc.Element("Definitions")
                                            .Element("Categories")
                                            .Elements())
            {
                if (item.Category.Name == cat.Element("Name").Value)
                {
                    create = false;
                }
            }
            if (create)
            {
                //create category
                XElement newCategory = new XElement("Category",
                          new XElement("Name", item.Category.Name));

                XMLDoc.Element("Definitions")
                     .Element("Categories").Add(newCategory);
            }
            #endregion

            // The block size comes from the item, each packaging gets a new Guid, and the creation
            // date is the current time in the short general format.
            XMLWriterHelper.PDKXmlWriter(XMLDoc, Guid.NewGuid(), item.BlockWidth, item.BlockHeight, FILE_NAME, modelFile, item.Ports,
                                            item.Abbreviation, item.Category.Name, item.Symbol, item.Icon, item.NodeDirections.ToArray(),
                                            isRect, width, length, diameter, item.URL, item.Engineer, item.Description,
                                            gerberFile, DateTime.Now.ToString("g"));
            // Rebuilt after the write so the next Validate or ContainsModel call sees the new
            // entry.
            manager = new CircuitManager();

            diagram.Messages.Add(new Message(MessageType.Info, "PDKSymbol: " + item.Abbreviation + " packaged successfully"));
            return validation;
        }

        /// <summary>
        /// Removes every component whose Name equals item.Name and drops the category if no
        /// component in it remains. It then saves, rebuilds the manager, and deletes item.FileName
        /// unless a remaining entry stores the same path.
        /// </summary>
        public void DeleteSymbol(PDKItem item)
        {
            XDocument XMLDoc = XDocument.Load(FILE_NAME);

            XMLDoc.Elements("Definitions")
                  .Elements("Components")
                  .Elements("ElectronicObject")
                  .Where(component => component.Element("Name").Value == item.Name)
                  .Remove();

            // Runs after the removal, so a category whose only member was this part counts zero
            // and is removed, while a category shared with another part is kept.
            if (XMLDoc.Elements("Definitions")
                  .Elements("Components")
                  .Elements("ElectronicObject")
                  .Where(component => component.Element("Category").Element("Name").Value == item.Category.Name).Count() == 0)
            {
                XMLDoc.Elements("Definitions")
                      .Elements("Categories")
                      .Elements("Category")
                      .Where(category => category.Element("Name").Value == item.Category.Name)
                      .Remove();
            }
            XMLDoc.Save(FILE_NAME);
            // Must come before the ContainsModel check so that check sees the catalogue without
            // the deleted part.
            manager = new CircuitManager();

            // item.FileName is compared with stored paths, so it must be the library path the
            // entry held; when another part still uses the same model file, the file is kept.
            if (!ContainsModel(item.FileName))
            {
                File.Delete(item.FileName);
            }
        }
    }
}

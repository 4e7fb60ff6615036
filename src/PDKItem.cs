/*
 * Holds five descriptive strings for a PDK entry on top of DataItemBase. Each setter stores the
 * value and raises a change notification only when the value differs. Equals compares all five
 * strings between two objects of the exact same type, and Clone copies them onto the base class's
 * copy.
 */
namespace Peltania.Electronics
{
    using System.IO;

    /// <summary>
    /// Provides a PDK item.
    /// </summary>
    public class PDKItem : DataItemBase
    {
        private string url;
        public string URL
        {
            get { return url; }
            set 
            {
                // A null field always takes the new value and notifies. Otherwise equal strings
                // are skipped: with url "a", setting "a" raises nothing, while "b" updates and
                // notifies. Setting null on a non-null field counts as a change, because
                // "a".Equals(null) is false.
                if (this.url != null)
                {
                    if(!this.url.Equals(value))
                    {
                        this.url = value;
                        this.OnPropertyChanged("URL");
                    }
                }
                else
                {
                    this.url = value;
                    this.OnPropertyChanged("URL");
                }
            }
        }

        private string engineerName;
        public string Engineer 
        { 
            get 
            { 
                return this.engineerName; 
            } 
            // Same change-only rule as URL. Engineer is the public name for the engineerName
            // field, and the event carries that public name.
            set 
            {
                if (this.engineerName != null)
                {
                    if (!this.engineerName.Equals(value))
                    {
                        this.engineerName = value;
                        this.OnPropertyChanged("Engineer");
                    }
                }
                else
                {
                    this.engineerName = value;
                    this.OnPropertyChanged("Engineer");
                }
            }
        }

        private string description;
        public string Description 
        { 
            get 
            { 
                return this.description; 
            } 
            set 
            {
                if (this.description != null)
                {
                    if (!this.description.Equals(value))
                    {
                        this.description = value;
                        this.OnPropertyChanged("Description");
                    }
                }
                else
                {
                    this.description = value;
                    this.OnPropertyChanged("Description");
                }
            }
        }

        private string gerberPath;
        /// <summary>
        /// Same change-only rule as URL. The event names "GerberFile", not the gerberPath field, so
        /// bound views match the property name.
        /// </summary>
        public string GerberFile 
        { 
            get 
            { 
                return gerberPath; 
            } 
            set 
            {
                if (this.gerberPath != null)
                {
                    if (!this.gerberPath.Equals(value))
                    {
                        this.gerberPath = value;
                        this.OnPropertyChanged("GerberFile");
                    }
                }
                else
                {
                    this.gerberPath = value;
                    this.OnPropertyChanged("GerberFile");
                }
            }
        }

        private string dateCreated;
        public string DateCreated 
        { 
            get 
            { 
                return this.dateCreated; 
            } 
            set 
            {
                if (this.dateCreated != null)
                {
                    if (!this.dateCreated.Equals(value))
                    {
                        this.dateCreated = value;
                        this.OnPropertyChanged("DateCreated");
                    }
                }
                else
                {
                    this.dateCreated = value;
                    this.OnPropertyChanged("DateCreated");
                }
            }
        }

        /// <summary>
        /// Fields start as empty strings rather than null. Assigning "" to a new item is therefore
        /// treated as no change and raises no event.
        /// </summary>
        public PDKItem()
        {
            this.url = string.Empty;
            this.engineerName = string.Empty;
            this.description = string.Empty;
            this.gerberPath = string.Empty;
            this.dateCreated = string.Empty;
        }

        public override bool Equals(object obj)
        {
            // Requiring the exact runtime type means an instance of a subclass never equals a
            // plain PDKItem, and the reverse holds too.
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            if (obj is PDKItem)
            {
                PDKItem cmp = obj as PDKItem;

                // String != compares by value, ordinally and case-sensitively, so "Abc" and "abc"
                // make the items unequal. The other object's properties are compared with this
                // object's fields.
                if (cmp.DateCreated != this.dateCreated) { return false; }
                if (cmp.Description != this.description) { return false; }
                if (cmp.Engineer != this.engineerName) { return false; }
                if (cmp.GerberFile != this.gerberPath) { return false; }
                if (cmp.URL != this.url) { return false; }

                return true;
            }
         
            return base.Equals(obj); 
        }
        
        public override ElectronicObject Clone()
        {
            // The base class's copy is taken first. The five strings are then assigned through the
            // copy's setters, which apply the same change-only notification rule.
            PDKItem cpy = base.Clone() as PDKItem;

            cpy.Engineer = this.Engineer;
            cpy.GerberFile = this.GerberFile;
            cpy.URL = this.URL;
            cpy.Description = this.Description;
            cpy.DateCreated = this.DateCreated;
            
            return cpy;
        }
    }
}

/*
 * Holds a typed text message with its creation time and optional arguments. Setting Created, Type
 * or Content raises PropertyChanged through OnPropertyChanged with that property's name.
 */
using System;
using System.ComponentModel;

namespace Peltania.Electronics
{
    public class Message : INotifyPropertyChanged
    {
        #region Private Properties
        private object[] arguments;
        #endregion

        #region Public Properties
        public object[] Arguments
        {
            get
            {
                return arguments;
            }
            set
            {
                arguments = value;
            }
        }
        #endregion

        #region Generated Private Properties
        private DateTime createdField;

        private MessageType typeField;

        private string contentField;

        #endregion

        #region Constructors
        public Message(MessageType type, string content)
        {
            this.createdField = DateTime.Now;
            this.typeField = type;
            this.contentField = content;
            // An empty array is stored, so Arguments is not null after this constructor.
            this.arguments = new object[] { };
        }

        /// <summary>
        /// A call with no extra arguments binds to the two-argument constructor; an explicit null
        /// passed for args is stored as null.
        /// </summary>
        public Message(MessageType type, string content, params object[] args)
        {
            this.createdField = DateTime.Now;
            this.typeField = type;
            this.contentField = content;
            this.arguments = args;
        }
        #endregion

        #region Generated Public Properties
        public System.DateTime Created
        {
            get
            {
                return this.createdField;
            }
            set
            {
                // The event fires only when the new time differs from the stored one.
                if ((this.createdField.Equals(value) != true))
                {
                    this.createdField = value;
                    this.OnPropertyChanged("Created");
                }
            }
        }

        public MessageType Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                // Unlike Created and Content, Type raises the event on every set, even when the
                // value is unchanged.
                this.typeField = value;
                this.OnPropertyChanged("Type");
            }
        }

        public string Content
        {
            get
            {
                return this.contentField;
            }
            set
            {
                // While the stored content is null any assignment raises the event, null included;
                // otherwise a value equal as a string is ignored.
                if (this.contentField != null)
                {
                    if (this.contentField.Equals(value) != true)
                    {
                        this.contentField = value;
                        this.OnPropertyChanged("Content");
                    }
                }
                else
                {
                    this.contentField = value;
                    this.OnPropertyChanged("Content");
                }
            }
        }
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers nothing is raised.
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

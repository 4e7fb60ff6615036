/*
 * Holds help topics, keeps a filtered view of them for display and lets a command trigger the
 * filtering. HelpManager owns the full Documents collection and a View collection: a
 * CollectionChanged handler mirrors additions, removals and resets from Documents into View, while
 * Filter rebuilds View from Documents by a case-insensitive topic search. Because both paths write
 * to View, documents added after a Filter call appear in View whether or not they match the
 * keyword. FilterHelpCommand is the bindable entry point, passing its parameter's text to Filter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Peltania.Electronics
{
   public class HelpDocument : INotifyPropertyChanged
    {

        private string topic;
        public string Topic
        {
            get => topic;
            set
            {
                // A null current topic is handled separately because Equals cannot be called on
                // null; assigning an unchanged value raises no event.
                if (topic == null)
                {
                    topic = value;
                    OnPropertyChanged("Topic");
                }
                else
                {
                    if (!topic.Equals(value))
                    {
                        topic = value;
                        OnPropertyChanged("Topic");
                    }
                }
            }
        }

        private string content;
        public string Content
        {
            get => content;
            set
            {
                if (content == null)
                {
                    content = value;
                    OnPropertyChanged("Content");
                }
                else
                {
                    if (!content.Equals(value))
                    {
                        content = value;
                        OnPropertyChanged("Content");
                    }
                }
            }
        }

        /// <summary>
        /// Fields are set directly, so construction raises no PropertyChanged.
        /// </summary>
        public HelpDocument(string topic, string content)
        {
            this.topic = topic;
            this.content = content;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // The local copy keeps the null check and the call on the same delegate even if
            // subscribers change in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class HelpManager : INotifyPropertyChanged
    {
        private ObservableCollection<HelpDocument> documents;
        public ObservableCollection<HelpDocument> Documents
        {
            get => documents;
            set
            {
                if (documents == null)
                {
                    documents = value;
                    documents.CollectionChanged += Documents_CollectionChanged;
                    OnPropertyChanged("Documents");
                }
                else
                {
                    // ObservableCollection does not override Equals, so this is a reference test.
                    // The handler moves from the old collection to the new one, but View is not
                    // rebuilt, so items already in the new collection show only after Filter or
                    // later changes.
                    if (!documents.Equals(value))
                    {
                        documents.CollectionChanged -= Documents_CollectionChanged;
                        documents = value;
                        documents.CollectionChanged += Documents_CollectionChanged;
                        OnPropertyChanged("Documents");
                    }

                }
            }
        }

        private ObservableCollection<HelpDocument> view;
        public ObservableCollection<HelpDocument> View => view;
        private FilterHelpCommand filterHelpCommand;
        public FilterHelpCommand FilterHelpCommand => filterHelpCommand;

        public HelpManager()
        {
            documents = new ObservableCollection<HelpDocument>();
            // Replacing Documents through the setter moves this handler to the new collection, so
            // View tracks additions to the new one.
            documents.CollectionChanged += Documents_CollectionChanged;
            view = new ObservableCollection<HelpDocument>();
            filterHelpCommand = new FilterHelpCommand(this);
        }

        public void Filter(string keyword)
        {
            view.Clear();
            // Case-insensitive substring match on Topic, so an empty keyword matches every
            // document; View is cleared first so each call shows only the current matches.
            IEnumerable<HelpDocument> matches = from x in documents where x.Topic.ToLower().Contains(keyword.ToLower()) select x;
            foreach (HelpDocument document in matches)
            {
                view.Add(document);
            }
        }

        private void Documents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Only the first item of each change is mirrored, and Replace actions are not
                // reflected in View.
                view.Add(e.NewItems[0] as HelpDocument);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Remove drops the first equal element, and HelpDocument does not override Equals,
                // so only that same instance is removed.
                view.Remove(e.OldItems[0] as HelpDocument);
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Clearing Documents raises Reset, which empties View.
                view.Clear();
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }


    }

    public class FilterHelpCommand :ICommand
    {
        private HelpManager manager;

        public bool CanExecute(object parameter)
        {
            // The command is always enabled.
            return true;
        }

        public event EventHandler CanExecuteChanged;
        public void Execute(object parameter)
        {
            // The parameter must not be null; its text becomes the filter keyword.
            manager.Filter(parameter.ToString());
        }

        public FilterHelpCommand(HelpManager manager)
        {
            this.manager = manager;
        }
    }
}

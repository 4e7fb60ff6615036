using System.Xml.Serialization;
using System.ComponentModel;

namespace Peltania.Electronics
{
    /// <summary>
    /// Ground element; it only carries its own change notification.
    /// </summary>
    public class Ground : ElectronicObject, INotifyPropertyChanged
    {
		#region Notification Property

		/// <summary>
		/// Hides the base event, so only subscribers holding a Ground reference get these
		/// notifications.
		/// </summary>
		public new event PropertyChangedEventHandler PropertyChanged;
		public new virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		//end notification


		public Ground() : base()
        {
        }
    }
}

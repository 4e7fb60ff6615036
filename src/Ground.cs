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
		/// Stands for the base event, so subscribers through the interface also get the
		/// notifications of the properties Ground inherits.
		/// </summary>
		public new event PropertyChangedEventHandler PropertyChanged
		{
			add { base.PropertyChanged += value; }
			remove { base.PropertyChanged -= value; }
		}
		public new virtual void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
		}
		#endregion

		//end notification


		public Ground() : base()
        {
        }
    }
}

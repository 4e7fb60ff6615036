using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Peltania.Electronics
{
	/// <summary>
	/// Port element whose tuning state is kept out of XML.
	/// </summary>
	public class Port : Component, INotifyPropertyChanged
	{
		#region Notification Property

		// Stands for the base event, so subscribers through the interface also get the
		// notifications of the properties this part inherits.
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

		private bool isTuned = false;
		/// <summary>
		/// Not serialized, so every loaded port starts untuned.
		/// </summary>
		[XmlIgnore]
		public bool IsTuned
		{
			get { return this.isTuned; }
			set
			{
				if (!this.isTuned.Equals(value))
				{
					this.isTuned = value;
					this.OnPropertyChanged("IsTuned");
				}
			}
		}

		public Port() : base()
		{
			this.isTuned = false;
		}
	}
}

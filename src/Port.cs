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

		public new event PropertyChangedEventHandler PropertyChanged;
		public new virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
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

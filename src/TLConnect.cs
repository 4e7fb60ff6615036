/*
 * Extends TL with two notifying integers, MinJoin and MaxJoin, copies them in Clone, and lets
 * AutoFill mirror attribute values for the MTEE and MCROSS abbreviations.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Peltania.Electronics
{	
	public class TLConnect : TL, INotifyPropertyChanged
	{	
		private int minJoinField;
		public int MinJoin
		{
			get { return this.minJoinField; }
			set
			{
				if (!this.minJoinField.Equals(value))
				{
					this.minJoinField = value;
					this.OnPropertyChanged("MinJoin");
				}
			}
		}

		private int maxJoinField;
		public int MaxJoin
		{
			get { return this.maxJoinField; }
			set
			{
				if (!this.maxJoinField.Equals(value))
				{
					this.maxJoinField = value;
					this.OnPropertyChanged("MaxJoin");
				}
			}
		}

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
		public override ElectronicObject Clone()
		{
			// The as cast yields a TLConnect only when the base Clone builds one for this
			// instance; both integers are then copied through their setters.
			TLConnect newObj = base.Clone() as TLConnect;
			newObj.MinJoin = this.minJoinField;
			newObj.MaxJoin = this.maxJoinField;
			return newObj;
		}

		/// <summary>
		/// Matching ignores case. MTEE copies attribute 0's value into 1; MCROSS copies 0 into 2
		/// and 1 into 3. The count checks skip a copy whose target is missing, and other
		/// abbreviations are left unchanged.
		/// </summary>
		public void AutoFill()
		{
			switch(this.Abbreviation.ToUpper())
			{
				case "MTEE":
					if (Attributes.Count > 1)
						Attributes[1].Value = Attributes[0].Value;
					break;
				case "MCROSS":
					if (Attributes.Count > 2)
						Attributes[2].Value = Attributes[0].Value;
					if (Attributes.Count > 3)
						Attributes[3].Value = Attributes[1].Value;
					break;
			}
		}

		#region Constructor
		public TLConnect() : base()
		{

		}
		#endregion
	}
}

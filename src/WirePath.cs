namespace Peltania.Electronics
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// One straight segment of a wire, from (X1, Y1) to (X2, Y2).
    /// </summary>
    public class WirePath : INotifyPropertyChanged, ICloneable
    {
        private bool isSelected;

        /// <summary>
        /// Initialize a segment between two positions.
        /// </summary>
        public WirePath(Position start, Position end)
            : this(start.X, start.Y, end.X, end.Y)
        {
        }

        /// <summary>
        /// Initialize a segment between two points.
        /// </summary>
        public WirePath(double x1, double y1, double x2, double y2)
        {
            this.X1 = x1;
            this.Y1 = y1;
            this.X2 = x2;
            this.Y2 = y2;
        }

        public double X1 { get; private set; }

        public double Y1 { get; private set; }

        public double X2 { get; private set; }

        public double Y2 { get; private set; }

        /// <summary>
        /// True when both ends lie on the same row.
        /// </summary>
        public bool IsHorizontal
        {
            get { return this.Y1 == this.Y2; }
        }

        /// <summary>
        /// The length of the segment.
        /// </summary>
        public double Length
        {
            get { return Math.Sqrt((this.X2 - this.X1) * (this.X2 - this.X1) + (this.Y2 - this.Y1) * (this.Y2 - this.Y1)); }
        }

        /// <summary>
        /// Gets/Sets whether the segment is shown as selected, together with its wire.
        /// </summary>
        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                this.isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Property change event handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event for notifiying that a change has been made.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns a copy of the segment without its event subscribers.
        /// </summary>
        public object Clone()
        {
            return new WirePath(this.X1, this.Y1, this.X2, this.Y2) { IsSelected = this.isSelected };
        }
    }
}

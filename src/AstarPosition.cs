/*
 * Holds one grid point of Pathfinder's A* search: where it is, the Bearing of the step that
 * reached it, the parts of its score, a Parent link and whether it lies on an existing wire. Every
 * setter stores the value and then raises PropertyChanged with that property's name. Nothing here
 * derives Score from the other parts; Pathfinder computes Cost + Heuristic + Penalty and writes
 * the result into Score.
 */
using System.ComponentModel;
namespace Peltania.Electronics
{
    public class AstarPosition : INotifyPropertyChanged
    {
        private Position position;
        public Position Position { get { return this.position; } set { this.position = value; this.OnPropertyChanged("Position"); } }

        private PinSide bearing;
        public PinSide Bearing { get { return this.bearing; } set { this.bearing = value; this.OnPropertyChanged("Bearing"); } }

        private double score;
        public double Score { get { return this.score; } set { this.score = value; this.OnPropertyChanged("Score"); } }

        private double cost;
        public double Cost { get { return this.cost; } set { this.cost = value; this.OnPropertyChanged("Cost"); } }

        private double heuristic;
        public double Heuristic { get { return this.heuristic; } set { this.heuristic = value; this.OnPropertyChanged("Heuristic"); } }

        private double penalty;
        public double Penalty { get { return this.penalty; } set { this.penalty = value; this.OnPropertyChanged("Penalty"); } }

        private AstarPosition parent;
        /// <summary>
        /// Links back toward the search origin, whose Parent stays null. Pathfinder follows this
        /// chain from the end point to rebuild the route.
        /// </summary>
        public AstarPosition Parent { get { return this.parent; } set { this.parent = value; this.OnPropertyChanged("Parent"); } }

        private bool onWire;
        public bool OnWire { get { return this.onWire; } set { this.onWire = value; this.OnPropertyChanged("OnWire"); } }

        public AstarPosition() { }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

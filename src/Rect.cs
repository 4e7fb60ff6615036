/*
 * Describes a quadrilateral by four corner points and gives the centre of its bounding box. The
 * Position constructor builds an axis-aligned square reaching 18 units on each side of a centre,
 * which Navigator tests wires against for each symbol. The eight-value constructor accepts any
 * corners.
 */
using System;
using System.Linq;

namespace Peltania.Electronics
{
    public class Rect
    {
        private double x1;
        private double x2;
        private double x3;
        private double x4;
        private double y1;
        private double y2;
        private double y3;
        private double y4;

        public double X1
        {
            get
            {
                return this.x1;
            }
            set
            {
                this.x1 = value;
            }
        }
        public double X2
        {
            get
            {
                return this.x2;
            }
            set
            {
                this.x2 = value;
            }
        }
        public double X3
        {
            get
            {
                return this.x3;
            }
            set
            {
                this.x3 = value;
            }
        }
        public double X4
        {
            get
            {
                return this.x4;
            }
            set
            {
                this.x4 = value;
            }
        }

        public double Y1
        {
            get
            {
                return this.y1;
            }
            set
            {
                this.y1 = value;
            }
        }
        public double Y2
        {
            get
            {
                return this.y2;
            }
            set
            {
                this.y2 = value;
            }
        }
        public double Y3
        {
            get
            {
                return this.y3;
            }
            set
            {
                this.y3 = value;
            }
        }
        public double Y4
        {
            get
            {
                return this.y4;
            }
            set
            {
                this.y4 = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="center">symbol position</param>
        public Rect(Position center)
        {        
            // Corners are stored top-left, top-right, bottom-right, bottom-left, taking the
            // smaller Y as top; for example, centre (100,50) gives X 82 to 118 and Y 32 to 68.
            Position topLeft = new Position(center.X - 18, center.Y - 18);


            Position topRight = new Position(center.X + 18, center.Y - 18);
            Position bottomRight = new Position(center.X + 18, center.Y + 18);
            Position bottomLeft = new Position(center.X - 18, center.Y + 18);

            x1 = topLeft.X;
            y1 = topLeft.Y;
            x2 = topRight.X;
            y2 = topRight.Y;
            x3 = bottomRight.X;
            y3 = bottomRight.Y;
            x4 = bottomLeft.X;
            y4 = bottomLeft.Y;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Rect(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
            this.x3 = x3;
            this.y3 = y3;
            this.x4 = x4;
            this.y4 = y4;
        }

        /// <summary>
        /// Returns the midpoint of the bounding box, not the average of the corners. For a square
        /// built from a centre it gives that centre back: (82+118)/2 = 100 and (32+68)/2 = 50.
        /// </summary>
        public Position CenterPoint
        {
            get {
                double maxX = Math.Max(Math.Max(x1, x2), Math.Max(x3, x4));
                double maxY = Math.Max(Math.Max(y1, y2), Math.Max(y3, y4));

                double minX = Math.Min(Math.Min(x1, x2), Math.Min(x3, x4));
                double minY = Math.Min(Math.Min(y1, y2), Math.Min(y3, y4));

                return new Position((minX + maxX) / 2, (minY + maxY) / 2);
            }
        }
    }
}

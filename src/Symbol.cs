/*
 * Models a circuit component placed on a drawing grid: a Symbol wraps an ElectronicObject, holds
 * its top-left X and Y and a Rotation, and derives connection points from the component's block
 * size and NodeDirections. Changing X, Y or Rotation marks the symbol modified and rebuilds
 * InternalNodes through GetVirtualNodes, which snaps points to a 9-unit grid and turns them by
 * quarter rotations. Adding or removing child symbols keeps Siblings in step by component label.
 * Validate reads those siblings and the component's attributes to set HasError and an Error code
 * string. GetYMatrix and GetYMatrixNotation map row and column keys through YMatrixIndexes and a
 * direction-based rotation offset onto the component's matrix entries, and XmlSerializer persists
 * the properties not marked XmlIgnore.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace Peltania.Electronics
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read NodeSymbol instances wherever a Symbol is
    /// declared, so the subclass round-trips through the same serializer; XmlIgnore on many
    /// properties below keeps derived and runtime-only state out of the XML.
    /// </summary>
    [XmlInclude(typeof(NodeSymbol))]
    public class Symbol : ElectronicGraphic, INotifyPropertyChanged
    {
        #region Grid

        /// <summary>
        /// Components of this symbol's child symbols, kept one per label by
        /// children_CollectionChanged; Contains searches it, and Validate and ValidateGerber flag
        /// the symbol as isolated when it is empty.
        /// </summary>
        private ObservableCollection<ElectronicObject> siblingsField;

        /// <summary>
        /// Grid step for connection points: GetVirtualNodes rounds each coordinate to a multiple of
        /// 9. Example: 40.5 / 9 = 4.5, which Math.Round takes to the even value 4, giving 36; 64.39
        /// / 9 ≈ 7.15 rounds to 7, giving 63.
        /// </summary>
        public const double MOVE_STEPS = 9.0;
        /// <summary>
        /// Half of this, 18, replaces a zero BlockWidth or BlockHeight in GetVirtualNodes before
        /// the corner angle is computed.
        /// </summary>
        public const double BLOCK_SIZE = 36;
        public const int FULL_DEGREE = 360;

        /// <remarks/>
        public ObservableCollection<ElectronicObject> Siblings
        {
            get
            {
                return this.siblingsField;
            }
            // A first assignment, or a collection that differs by Equals, replaces the field and
            // raises a change; assigning an equal collection leaves the field alone and stays
            // silent.
            set
            {
                if (this.siblingsField != null)
                {
                    if (!this.siblingsField.Equals(value))
                    {
                        this.siblingsField = value;
                        this.OnPropertyChanged("Siblings");
                    }
                }
                else
                {
                    this.siblingsField = value;
                    this.OnPropertyChanged("Siblings");
                }
            }
        }

        #endregion //Grid

        #region Grid

        private double rotationField;
        private double xField;
        private double yField;
        /// <summary>
        /// Set to true by the X, Y and Rotation setters without going through the Modified setter;
        /// protected so subclasses can read and set it too.
        /// </summary>
        protected bool modified;

        public double Rotation
        {
            get
            {
                return this.rotationField;
            }
            // The order matters: the new angle is stored before GetInternalNodes runs, because
            // node placement reads rotationField. Only 0, 90, 180 and 270 turn the nodes; any
            // other value is stored, but the nodes are placed as if unrotated.
            set
            {
                if (!this.rotationField.Equals(value))
                {
                    this.rotationField = value;
                    this.OnPropertyChanged("Rotation");
                    this.modified = true;
                    this.OnPropertyChanged("Modified");
                    GetInternalNodes();
                }
            }
        }

        public double X
        {
            get
            {
                return this.xField;
            }
            // Every real change rebuilds InternalNodes, so setting X and then Y rebuilds twice; an
            // equal value is ignored and leaves Modified untouched.
            set
            {
                if (!this.xField.Equals(value))
                {
                    this.xField = value;
                    this.OnPropertyChanged("X");

                    this.modified = true;
                    this.OnPropertyChanged("Modified");
                    GetInternalNodes();
                }
            }
        }

        public double Y
        {
            get
            {
                return this.yField;
            }
            set
            {
                if (!this.yField.Equals(value))
                {
                    this.yField = value;
                    this.OnPropertyChanged("Y");

                    this.modified = true;
                    this.OnPropertyChanged("Modified");
                    GetInternalNodes();
                }
            }
        }

        /// <summary>
        /// Not serialized. Its setter is the way to clear the flag that X, Y and Rotation raise,
        /// and it notifies only when the value actually flips.
        /// </summary>
        [XmlIgnore]
        public bool Modified
        {
            get
            {
                return this.modified;
            }
            set
            {
                if (!this.modified.Equals(value))
                {
                    this.modified = value;
                    this.OnPropertyChanged("Modified");
                }
            }
        }

        #endregion //Grid

        #region Node

        /// <summary>
        /// Cached center, refreshed by the CenterPoint getter and by GetVirtualNodes;
        /// GetInternalNodes and AdjustNodePosition read it right after reading VirtualNodes, so it
        /// holds the center that matches the nodes they are working with.
        /// </summary>
        Position centerPoint;

        [XmlIgnore]
        public Position CenterPoint
        {
            get
            {
                // The center is the top-left corner plus half the block size. Example: X 36, Y 72
                // and a 36 by 36 block give (54, 90).
                centerPoint = new Position(xField + (componentField.BlockWidth / 2), yField + (componentField.BlockHeight / 2));
                return centerPoint;
            }
        }

        double halfWidth;

        [XmlIgnore]
        public double HalfWidth
        {
            get
            {
                return componentField.BlockWidth / 2;
            }
        }

        double halfHeight;

        [XmlIgnore]
        public double HalfHeight
        {
            get
            {
                return componentField.BlockHeight / 2;
            }
        }

        /// <summary>
        /// Each read runs GetVirtualNodes again and returns a fresh array, so callers that loop
        /// over it, such as children_CollectionChanged, recompute the nodes on every access; with
        /// no component the array is empty.
        /// </summary>
        [XmlIgnore]
        public Position[] VirtualNodes
        {
            get
            {
                if (componentField != null)
                {
                    return GetVirtualNodes();
                }
                else
                {
                    return new Position[0];
                }

            }
        }

        /// <summary>
        /// Returns null rather than throwing when no nodes have been built, as LastInternalNode
        /// does.
        /// </summary>
        [XmlIgnore]
        public SymbolNode FirstInternalNode
        {
            get
            {
                if (internalNodes.Count == 0)
                {
                    return null;
                }
                else
                {
                    return internalNodes[0];
                }
            }
        }

        [XmlIgnore]
        public SymbolNode LastInternalNode
        {
            get
            {
                int index = internalNodes.Count - 1;
                if (index < 0)
                {
                    return null;
                }
                else
                {
                    return internalNodes[index];
                }
            }
        }

        /// <summary>
        /// Node objects for this symbol, one per entry of the component's NodeDirections and in the
        /// same order; GetInternalNodes replaces them wholesale, while AdjustNodePosition updates
        /// them in place.
        /// </summary>
        private ObservableCollection<SymbolNode> internalNodes;

        [XmlIgnore]
        public ObservableCollection<SymbolNode> InternalNodes
        {
            get
            {
                return internalNodes;
            }

            set
            {
                if (internalNodes != null)
                {
                    if (!internalNodes.Equals(value))
                    {
                        internalNodes = value;
                        OnPropertyChanged("InternalNodes");
                    }
                }
                else
                {
                    internalNodes = value;
                    OnPropertyChanged("InternalNodes");
                }
            }
        }

        /// <summary>
        /// Works out one connection point per direction in NodeDirections. A ray leaves the block's
        /// center at that angle, the point where it crosses the block rectangle is snapped to the
        /// MOVE_STEPS grid, and its offset from the center is turned by the symbol's rotation.
        /// Angles run with 0 along +X, 90 along +Y, 180 along -X and 270 along -Y, and the returned
        /// array keeps the order of NodeDirections.
        /// </summary>
        public Position[] GetVirtualNodes()
        {
            centerPoint = new Position(xField + (componentField.BlockWidth / 2), yField + (componentField.BlockHeight / 2));
            List<Position> nodeList = new List<Position>();
            // A zero size is replaced with 18 and written back into the component itself, so the
            // division in the angle below never has a zero denominator and later reads see the new
            // size.
            if (componentField.BlockWidth == 0)
            {
                componentField.BlockWidth = (int)Symbol.BLOCK_SIZE / 2;
            }

            if (componentField.BlockHeight == 0)
            {
                componentField.BlockHeight = (int)Symbol.BLOCK_SIZE / 2;
            }

            // Angle in degrees from the center to a block corner, measured from the horizontal; it
            // decides whether a ray meets a vertical or a horizontal side. Example: a 36 by 36
            // block gives atan(18 / 18) = 45.
            double angle = Math.Atan((componentField.BlockHeight / 2 / (componentField.BlockWidth / 2))) * 180 / Math.PI;
            // A NodeSymbol gets a single node at its center, and its NodeDirections are not read.
            if (this is NodeSymbol)
            {
                nodeList.Add(new Position(centerPoint.X, centerPoint.Y));
            }
            else
            {
                foreach (double degree in componentField.NodeDirections)
                {
                    double tempX = 0;
                    double tempY = 0;
                    // Splits the direction into a quadrant q and an angle within it. Example: 120
                    // gives q 1 and 30. A direction of 360 or more, or below 0, gives a q that no
                    // branch handles, so its node stays at the center.
                    double tempDegree = (degree % 90);
                    int q = Convert.ToInt32(Math.Floor(degree / 90));
                    Position p = new Position(centerPoint.X, centerPoint.Y);

                    // Quadrant 0 runs from +X toward +Y. Within the corner angle the ray meets the
                    // +X side, so the x offset is half the width and the y offset is that times
                    // the tangent of the angle. Example with a 36 by 36 block centered at (54,
                    // 54): direction 30 gives offsets 18 and about 10.39, which snap to (72, 63).
                    if (q == 0 && tempDegree <= angle)
                    {
                        tempX = componentField.BlockWidth / 2;
                        tempY = tempX / Math.Cos(tempDegree * Math.PI / 180) * Math.Sin(tempDegree * Math.PI / 180);

                        // Snapping happens before the rotation below, so rotated nodes are grid
                        // offsets turned about the center and are not snapped again.
                        double x = Math.Round((centerPoint.X + tempX) / MOVE_STEPS) * MOVE_STEPS;
                        double y = Math.Round((centerPoint.Y + tempY) / MOVE_STEPS) * MOVE_STEPS;
                        p = new Position(x, y);
                    }
                    else if (q == 0 && tempDegree > angle)
                    {
                        // Past the corner angle the ray meets the +Y side: the y offset is half
                        // the height and the x offset is that times tan(90 - angle), shrinking to
                        // 0 as the direction nears 90.
                        tempY = componentField.BlockHeight / 2;
                        tempX = (tempY / Math.Cos((90 - tempDegree) * Math.PI / 180)) * Math.Sin((90 - tempDegree) * Math.PI / 180);
                        double x = Math.Round((centerPoint.X + tempX) / MOVE_STEPS) * MOVE_STEPS;
                        double y = Math.Round((centerPoint.Y + tempY) / MOVE_STEPS) * MOVE_STEPS;
                        p = new Position(x, y);
                    }
                    else if (q == 1 && tempDegree <= 90 - angle)
                    {
                        // In quadrant 1 the angle is measured from +Y toward -X, so the threshold
                        // is 90 minus the corner angle and the x offset is subtracted.
                        tempY = componentField.BlockHeight / 2;
                        tempX = (tempY / Math.Cos(tempDegree * Math.PI / 180)) * Math.Sin(tempDegree * Math.PI / 180);
                        double x = Math.Round((centerPoint.X - tempX) / MOVE_STEPS) * MOVE_STEPS;
                        double y = Math.Round((centerPoint.Y + tempY) / MOVE_STEPS) * MOVE_STEPS;
                        p = new Position(x, y);
                    }
                    else if (q == 1 && tempDegree > 90 - angle)
                    {
                        tempX = componentField.BlockWidth / 2;
                        tempY = (tempX / Math.Cos((90 - tempDegree) * Math.PI / 180)) * Math.Sin((90 - tempDegree) * Math.PI / 180);
                        double x = Math.Round((centerPoint.X - tempX) / MOVE_STEPS) * MOVE_STEPS;
                        double y = Math.Round((centerPoint.Y + tempY) / MOVE_STEPS) * MOVE_STEPS;
                        p = new Position(x, y);
                    }
                    else if (q == 2 && tempDegree <= angle)
                    {
                        // Quadrant 2 mirrors quadrant 0 through the center, so both offsets are
                        // subtracted. Example: direction 180 gives the point half a width left of
                        // the center.
                        tempX = componentField.BlockWidth / 2;
                        tempY = (tempX / Math.Cos(tempDegree * Math.PI / 180)) * Math.Sin(tempDegree * Math.PI / 180);
                        double x = Math.Round((centerPoint.X - tempX) / MOVE_STEPS) * MOVE_STEPS;
                        double y = Math.Round((centerPoint.Y - tempY) / MOVE_STEPS) * MOVE_STEPS;
                        p = new Position(x, y);
                    }
                    else if (q == 2 && tempDegree > angle)
                    {
                        tempY = componentField.BlockHeight / 2;
                        tempX = (tempY / Math.Cos((90 - tempDegree) * Math.PI / 180)) * Math.Sin((90 - tempDegree) * Math.PI / 180);
                        double x = Math.Round((centerPoint.X - tempX) / MOVE_STEPS) * MOVE_STEPS;
                        double y = Math.Round((centerPoint.Y - tempY) / MOVE_STEPS) * MOVE_STEPS;
                        p = new Position(x, y);
                    }
                    else if (q == 3 && tempDegree <= 90 - angle)
                    {
                        // Quadrant 3 runs from -Y toward +X and mirrors quadrant 1: x is added and
                        // y subtracted, with the same threshold of 90 minus the corner angle.
                        tempY = componentField.BlockHeight / 2;
                        tempX = (tempY / Math.Cos(tempDegree * Math.PI / 180)) * Math.Sin(tempDegree * Math.PI / 180);
                        double x = Math.Round((centerPoint.X + tempX) / MOVE_STEPS) * MOVE_STEPS;
                        double y = Math.Round((centerPoint.Y - tempY) / MOVE_STEPS) * MOVE_STEPS;
                        p = new Position(x, y);
                    }
                    else if (q == 3 && tempDegree > 90 - angle)
                    {
                        tempX = componentField.BlockWidth / 2;
                        tempY = (tempX / Math.Cos((90 - tempDegree) * Math.PI / 180)) * Math.Sin((90 - tempDegree) * Math.PI / 180);
                        double x = Math.Round((centerPoint.X + tempX) / MOVE_STEPS) * MOVE_STEPS;
                        double y = Math.Round((centerPoint.Y - tempY) / MOVE_STEPS) * MOVE_STEPS;
                        p = new Position(x, y);
                    }

                    // Offset of the snapped point from the center; the switch turns this vector
                    // and adds it back to the center.
                    double dX = (p.X - centerPoint.X);
                    double dY = (p.Y - centerPoint.Y);
                    switch (rotationField) // MATH: Rotate the vector (dX, dY) around (0, 0) by this object's rotation.
                    {
                        case 0: // 0deg	(dX,  dY) => ( dX,  dY)
                            nodeList.Add(new Position(p.X, p.Y));
                            break;
                        case 90: // 90deg	(dX,  dY) => (-dY,  dX)
                            nodeList.Add(new Position((centerPoint.X - dY), (centerPoint.Y + dX)));
                            break;
                        case 180: // 180deg	(dX,  dY) => (-dX, -dY)
                            nodeList.Add(new Position((centerPoint.X - dX), (centerPoint.Y - dY)));
                            break;
                        case 270: // 270deg	(dX,  dY) => ( dY, -dX)
                            nodeList.Add(new Position((centerPoint.X + dY), (centerPoint.Y - dX)));
                            break;
                        // Rotations other than the four quarter turns fall back to the unrotated
                        // point. Example: with rotation 90, an offset (18, 0) becomes (0, 18),
                        // moving a node on the +X side to the +Y side.
                        default:
                            nodeList.Add(new Position(p.X, p.Y));
                            break;
                    }
                }
            }
            // GetInternalNodes and AdjustNodePosition index this array by position in
            // NodeDirections, so its order must match that list.
            return nodeList.ToArray();
        }

        /// <summary>
        /// Rebuilds InternalNodes from scratch. Each direction gets a new SymbolNode placed at its
        /// virtual node, with RelativePosition set to the offset turned back into the unrotated
        /// frame. Wires that held the previous node objects keep them until ResetWire matches them
        /// to the new ones. Does nothing while there is no component.
        /// </summary>
        public void GetInternalNodes()
        {
            if (componentField == null)
            {
                return;
            }
            // Reading VirtualNodes first also refreshes centerPoint, which the offsets below are
            // measured against.
            Position[] virtualNodes = this.VirtualNodes;
            // Clearing the observable collection raises a reset for listeners before the new nodes
            // are added one by one.
            internalNodes.Clear();

            for (int index = 0; index < componentField.NodeDirections.Count; index++)
            {
                double degree = componentField.NodeDirections[index];
                // Each node is built from its owner, the component label, its index and its
                // direction.
                SymbolNode node = new SymbolNode(this, componentField.Label, index, degree);

                node.Position = virtualNodes[index];

                double dX = (virtualNodes[index].X - centerPoint.X);
                double dY = (virtualNodes[index].Y - centerPoint.Y);
                double length = Math.Sqrt(Math.Pow(dX, 2) + Math.Pow(dY, 2));

                switch (rotationField) // Rotate the vector (dX, dY) back around the center of the symbol by this object's rotation.
                {
                    case 0: // 0deg	(dX,  dY) => ( dX,  dY)
                        node.RelativePosition = new Position(dX, dY);
                        break;
                    // Inverse of the 90-degree turn in GetVirtualNodes, so RelativePosition
                    // recovers the unrotated offset. Example: an unrotated (18, 0) turned by 90
                    // becomes (0, 18), and (dY, -dX) maps that back to (18, 0).
                    case 90: // 90deg	(dX,  dY) => ( dY, -dX)
                        node.RelativePosition = new Position(dY, -dX);
                        break;
                    case 180: // 180deg	(dX,  dY) => (-dX, -dY)
                        node.RelativePosition = new Position(-dX, -dY);
                        break;
                    case 270: // 270deg	(dX,  dY) => (-dY,  dX)
                        node.RelativePosition = new Position(-dY, dX);
                        break;
                    default:
                        node.RelativePosition = new Position(dX, dY);
                        break;
                }
                internalNodes.Add(node); // translated relative position
            }
        }

        /// <summary>
        /// Moves the existing node objects to the current virtual nodes instead of replacing them,
        /// so references held elsewhere, such as wire ends, stay valid. It expects InternalNodes to
        /// already hold at least one node per direction, as GetInternalNodes leaves it.
        /// </summary>
        public void AdjustNodePosition()
        {
            Position[] virtualNodes = this.VirtualNodes;

            for (int index = 0; index < componentField.NodeDirections.Count; index++)
            {
                double degree = componentField.NodeDirections[index];

                // Direction is also copied from NodeDirections, so the existing nodes pick up the
                // component's current direction list.
                internalNodes[index].Position = virtualNodes[index];
                internalNodes[index].Direction = degree;

                double dX = (virtualNodes[index].X - centerPoint.X);
                double dY = (virtualNodes[index].Y - centerPoint.Y);

                switch (rotationField) // Rotate the vector (dX, dY) back around the center of the symbol by this object's rotation.
                {
                    case 0: // 0deg	(dX,  dY) => ( dX,  dY)
                        internalNodes[index].RelativePosition = new Position(dX, dY);
                        break;
                    case 90: // 90deg	(dX,  dY) => ( dY, -dX)
                        internalNodes[index].RelativePosition = new Position(dY, -dX);
                        break;
                    case 180: // 180deg	(dX,  dY) => (-dX, -dY)
                        internalNodes[index].RelativePosition = new Position(-dX, -dY);
                        break;
                    case 270: // 270deg	(dX,  dY) => (-dY,  dX)
                        internalNodes[index].RelativePosition = new Position(-dY, dX);
                        break;
                    default:
                        internalNodes[index].RelativePosition = new Position(dX, dY);
                        break;
                }
            }
        }
        #endregion //Node

        #region Wire

        /// <summary>
        /// Wires attached to this symbol; ResetWire re-points their ends, GetShorted scans them and
        /// CloneWithConnectedWires copies them.
        /// </summary>
        ObservableCollection<Wire> connectedWires;

        [XmlIgnore]
        public ObservableCollection<Wire> ConnectedWires
        {
            get
            {
                return connectedWires;
            }
            set
            {
                if (connectedWires != null)
                {
                    if (!connectedWires.Equals(value))
                    {
                        connectedWires = value;
                        OnPropertyChanged("ConnectedWires");
                    }
                }
                else
                {
                    connectedWires = value;
                    OnPropertyChanged("ConnectedWires");
                }
            }
        }

        /// <summary>
        /// Each pair's Key is matched against the row and column arguments of GetYMatrix and
        /// GetYMatrixNotation. Its Value is a port index, which the rotation count shifts to pick a
        /// matrix row or column. Several pairs with the same Key make those methods combine several
        /// entries.
        /// </summary>
        private List<KeyValuePair<int, int>> yMatrixIndexes;

        [XmlIgnore]
        public List<KeyValuePair<int, int>> YMatrixIndexes
        {
            get { return yMatrixIndexes; }
            set { yMatrixIndexes = value; }
        }
        /// <summary>
        /// The component this symbol draws; it supplies the block size, NodeDirections, label,
        /// attributes and matrix data that most methods here read.
        /// </summary>
        private ElectronicObject componentField;
        /// <remarks/>
        public ElectronicObject Component
        {
            get
            {
                return this.componentField;
            }
            set
            {
                // A first assignment, or a change judged by the component's Equals, triggers
                // Validate right away, so the error state follows the new component; an equal
                // component is ignored without revalidation. Nodes are not rebuilt here.
                if (componentField != null)
                {
                    if (!this.componentField.Equals(value))
                    {
                        this.componentField = value;
                        OnPropertyChanged("Component");
                        Validate();
                    }
                }
                else
                {
                    this.componentField = value;
                    OnPropertyChanged("Component");
                    Validate();
                }
            }
        }

        #endregion //Wire

        /// <summary>
        /// Linear search of the sibling components by exact label; returns false when there are no
        /// siblings.
        /// </summary>
        public bool Contains(string label)
        {
            foreach (ElectronicObject sibling in this.siblingsField)
            {
                if (sibling.Label.Equals(label))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Written by Validate and ValidateGerber; this setter raises no change notification.
        /// </summary>
        private bool hasError;
        [XmlIgnore]
        public bool HasError
        {
            get { return hasError; }
            set { hasError = value; }
        }

        /// <summary>
        /// Error codes appended by the validation methods; reset to empty at the start of each run
        /// and readable only through Error.
        /// </summary>
        private string error;
        [XmlIgnore]
        public string Error
        {
            get { return error; }
        }

        /// <summary>
        /// Plain reference; children_CollectionChanged does not set it.
        /// </summary>
        private Symbol parent;
        [XmlIgnore]
        public Symbol Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }

        private ObservableCollection<Symbol> children;
        [XmlIgnore]
        public ObservableCollection<Symbol> Children
        {
            get
            {
                return children;
            }
            // The constructor hooks children_CollectionChanged onto the collection it creates;
            // this setter attaches no handler to a collection assigned here.
            set
            {
                if (children != null)
                {
                    if (!children.Equals(value))
                    {
                        children = value;
                        OnPropertyChanged("Children");
                    }
                }
                else
                {
                    children = value;
                    OnPropertyChanged("Children");
                }
            }
        }

        /// <summary>
        /// Starts true in the constructor; the setter notifies on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        private bool isSearched;
        [XmlIgnore]
        public bool IsSearched
        {
            get { return isSearched; }
            set
            {
                isSearched = value;
                OnPropertyChanged("IsSearched");
            }
        }

        /// <summary>
        /// Fields are set directly, so construction raises no notifications, runs no validation and
        /// builds no nodes; every collection starts empty and non-null.
        /// </summary>
        public Symbol()
        {
            this.modified = false;
            this.isSelected = false;
            // A blank component gives VirtualNodes and CenterPoint something to read before
            // Component is assigned.
            this.componentField = new ElectronicObject();
            this.children = new ObservableCollection<Symbol>();
            // Hooking the handler here keeps Siblings in step with children added or removed
            // later.
            this.children.CollectionChanged += children_CollectionChanged;
            this.siblingsField = new ObservableCollection<ElectronicObject>();
            this.yMatrixIndexes = new List<KeyValuePair<int, int>>();
            this.internalNodes = new ObservableCollection<SymbolNode>();
            this.connectedWires = new ObservableCollection<Wire>();
            this.isSearched = true;
        }

        public override string ToString()
        {
            return this.Label;
        }

        /// <summary>
        /// Symbols are equal only when they share the runtime type, so a NodeSymbol never equals a
        /// plain Symbol, and when label, X, Y, rotation and component all match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!obj.GetType().Equals(this.GetType()))
            {
                return false;
            }

            if (obj is Symbol)
            {
                Symbol other = obj as Symbol;

                if (other.Label != this.Label) return false;
                if (other.X != this.xField) return false;
                if (other.Y != this.yField) return false;
                if (other.Rotation != this.rotationField) return false;
                if (!other.Component.Equals(this.componentField)) return false;

                return true;
            }
            else
            {
                return base.Equals(obj);
            }
        }

        /// <summary>
        /// Hashes only the label; equal symbols always share a label, so this agrees with Equals,
        /// while symbols that differ only in position share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Label.GetHashCode();
        }

        /// <summary>
        /// Copies Guid and label and gives the copy its own cloned component. Component is set
        /// before Rotation, X and Y, so the node rebuild each of those setters triggers uses the
        /// cloned sizes. The Component setter may validate the copy, and with no siblings that
        /// yields IsolatedIncomplete. A copy at a non-zero position reports Modified. Children,
        /// siblings and wires are not copied.
        /// </summary>
        public override ElectronicGraphic Clone()
        {
            Symbol newSymbol = new Symbol();

            // The Symbol made above is discarded for node symbols so that the copy keeps the
            // subtype.
            if (this is NodeSymbol)
            {
                newSymbol = new NodeSymbol();
            }
            newSymbol.Guid = this.Guid;
            newSymbol.Component = this.componentField.Clone();
            newSymbol.Label = this.Label;
            newSymbol.Rotation = this.rotationField;
            newSymbol.X = this.xField;
            newSymbol.Y = this.yField;
            return newSymbol;
        }

        /// <summary>
        /// Makes the same copy as Clone, plus a Wire.Clone of each connected wire added before the
        /// other fields are set; the copied wires are not re-pointed at the new symbol's nodes
        /// here.
        /// </summary>
        public ElectronicGraphic CloneWithConnectedWires()
        {
            Symbol newSymbol = new Symbol();
            if (this is NodeSymbol)
            {
                newSymbol = new NodeSymbol();
            }

            foreach (Wire wire in connectedWires)
            {
                newSymbol.ConnectedWires.Add(wire.Clone() as Wire);
            }
            newSymbol.Guid = this.Guid;
            newSymbol.Component = this.componentField.Clone();
            newSymbol.Label = this.Label;
            newSymbol.Rotation = this.rotationField;
            newSymbol.X = this.xField;
            newSymbol.Y = this.yField;
            return newSymbol;
        }

        /// <summary>
        /// Builds the nodes first if none exist yet, then matches on node Label alone; if the list
        /// is still empty after the rebuild, the result is false.
        /// </summary>
        public bool ContainsNode(SymbolNode sender)
        {
            if (internalNodes.Count == 0)
            {
                GetInternalNodes();
            }
            foreach (SymbolNode node in internalNodes)
            {
                if (node.Label.Equals(sender.Label)) return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the component against a fixed series of rules and records codes in Error. Most
        /// failures return at once, but the data-item chart check, the coupled-line Zo checks and
        /// the finger and turn counts only append, so Error can hold several codes run together.
        /// Example: a data item with no ChartParams named GROUND next to a PORT can end as
        /// MissingTouchstoneInformationOneOrMoreGrounds.
        /// </summary>
        public void Validate()
        {
            this.hasError = false; // reset
            this.error = string.Empty; //reset

            try
            {
                #region Peltania Validation Condition

                // An isolated symbol reports only IsolatedIncomplete; no other rule is checked.
                if (siblingsField.Count == 0)
                {
                    this.hasError = true;
                    this.error += "IsolatedIncomplete";
                    return;

                }

                // Counts the attributes with a non-zero magnitude and requires at least MinJoin of
                // them. Example: MinJoin 2 with magnitudes 50, 0 and 0 counts 1 and fails with
                // MissingParameter.
                if (this.componentField is TLConnect)
                {
                    int minimumParameter = (this.componentField as TLConnect).MinJoin;
                    int count = 0;
                    foreach (Attribute attribute in (this.componentField as TLConnect).Attributes)
                    {
                        if (attribute.Value.Magnitude > 0)
                        {
                            count++;
                        }
                    }
                    if (count < minimumParameter)
                    {
                        this.hasError = true;
                        this.error += "MissingParameter";
                        return;
                    }
                }

                // Each attribute goes through the checks in order: the imaginary part for
                // real-only attributes, then a skip for dB, then the length rules for m or a zero
                // test for any other unit. The first failure ends validation.
                if (this.componentField is Component)
                {
                    foreach (Attribute attribute in (this.componentField as Component).Attributes)
                    {
                        if (!attribute.IsComplex)
                        {
                            if (attribute.Value.Imaginary != 0)
                            {
                                this.hasError = true;
                                // This message is the attribute name followed by text, not a code.
                                this.error += attribute.Name + " must in real number";
                                return;
                            }
                        }

                        if (attribute.Uom.Unit == "dB")
                        {
                            continue; // dB no need to check 0 or negative value.
                        }

                        // Lengths may not be negative; a zero length is allowed only for data
                        // items and for components in the ARTWORK category, whose name is compared
                        // in upper case.
                        if (attribute.Uom.Unit == "m")
                        {
                            // Artwork and DataItem can be 0.
                            if (componentField.Category.Name.ToUpper() != "ARTWORK" && !(this.componentField is DataItemBase) && attribute.Value == 0)
                            {
                                this.hasError = true;
                                this.error += "ComponentNullValue";
                                return;
                            }

                            if (attribute.Value.Real < 0)
                            {
                                this.hasError = true;
                                this.error += "NegativeDimension";
                                return;
                            }
                        }
                        else
                        {
                            // Only an exact zero value is rejected at this step.
                            if (attribute.Value == 0) // Other units like A, V, F, H.... no zero or negative.
                            {
                                this.hasError = true;
                                this.error += "ComponentNullValue";
                                return;
                            }
                        }
                    }
                }


                // A data item without chart parameters records MissingTouchstoneInformation but
                // validation keeps going, so a name rule below may add a second code.
                if (this.componentField is DataItemBase)
                {
                    if ((this.componentField as DataItemBase).ChartParams.Count == 0)
                    {
                        this.hasError = true;
                        this.error += "MissingTouchstoneInformation";
                    }
                }

                // Name rules, compared in upper case. The ground and port rules look at sibling
                // names: a GROUND beside a PORT, INPUT or OUTPUT fails, and so does a PORT, INPUT
                // or OUTPUT beside another of those three.
                switch (this.componentField.Name.ToUpper())
                {
                    case "GROUND":
                        if (siblingsField.Where(f => f.Name.ToUpper() == "PORT" || f.Name.ToUpper() == "INPUT" || f.Name.ToUpper() == "OUTPUT").Count() > 0)
                        {
                            this.hasError = true;
                            this.error += "OneOrMoreGrounds";
                            return;
                        }
                        break;
                    case "PORT":
                    case "INPUT":
                    case "OUTPUT":
                        if (siblingsField.Where(f => f.Name.ToUpper() == "PORT" || f.Name.ToUpper() == "INPUT" || f.Name.ToUpper() == "OUTPUT").Count() > 0)
                        {
                            this.hasError = true;
                            this.error += "ShortCircuitCreated";
                            return;
                        }
                        break;

                    // k must have a magnitude below 1, so 0.7 passes and 1.0 fails with
                    // Hybrid90kLessThan1.
                    case "HYBRID90":
                        foreach (Attribute attribute in (this.componentField as Component).Attributes)
                        {
                            if (attribute.Name == "k")
                            {
                                if (attribute.Value.Magnitude >= 1 || attribute.Value.Magnitude < 0)
                                {
                                    this.hasError = true;
                                    this.error += "Hybrid90kLessThan1";
                                    return;
                                }
                            }
                        }
                        break;
                    // Transformers use the Hybrid90 code for k and also need positive Lp and Ls;
                    // the lossy variant below applies the same three rules.
                    case "TRANSFORMER":
                        foreach (Attribute attribute in (this.componentField as Component).Attributes)
                        {
                            if (attribute.Name == "k")
                            {
                                if (attribute.Value.Magnitude >= 1 || attribute.Value.Magnitude < 0)
                                {
                                    this.hasError = true;
                                    this.error += "Hybrid90kLessThan1";
                                    return;
                                }
                            }
                            if (attribute.Name == "Lp")
                            {
                                if (attribute.Value.Magnitude <= 0)
                                {
                                    this.hasError = true;
                                    this.error += "Lpmustbebiggerthan0";
                                    return;
                                }
                            }
                            if (attribute.Name == "Ls")
                            {
                                if (attribute.Value.Magnitude <= 0)
                                {
                                    this.hasError = true;
                                    this.error += "Lsmustbebiggerthan0";
                                    return;
                                }
                            }
                        }
                        break;

                    case "TRANSFORMERLOSSY":
                        foreach (Attribute attribute in (this.componentField as Component).Attributes)
                        {
                            if (attribute.Name == "k")
                            {
                                if (attribute.Value.Magnitude >= 1 || attribute.Value.Magnitude < 0)
                                {
                                    this.hasError = true;
                                    this.error += "Hybrid90kLessThan1";
                                    return;
                                }
                            }
                            if (attribute.Name == "Lp")
                            {
                                if (attribute.Value.Magnitude <= 0)
                                {
                                    this.hasError = true;
                                    this.error += "Lpmustbebiggerthan0";
                                    return;
                                }
                            }
                            if (attribute.Name == "Ls")
                            {
                                if (attribute.Value.Magnitude <= 0)
                                {
                                    this.hasError = true;
                                    this.error += "Lsmustbebiggerthan0";
                                    return;
                                }
                            }
                        }
                        break;

                    // For coupled lines the first Ze attribute is paired with the first Zo
                    // attribute. Equal values, a Zo magnitude above Ze, or a non-positive Zo each
                    // append a code and stop the Zo scan; after that, a non-positive Ze appends
                    // ZoGreaterThan0 and returns. Example: Ze 50 with Zo 60 gives ZeGreaterThanZo;
                    // Ze 0 with Zo 0 gives ZeCannotEqualZoZoGreaterThan0.
                    case "SL_COUPLEDLINE":
                    case "SSL_COUPLEDLINE":
                    case "MS_COUPLEDLINE":
                        foreach (Attribute attribute in (this.componentField as Component).Attributes)
                        {
                            if (attribute.Name == "Ze")
                            {
                                foreach (Attribute oddImpedanceAttribute in (this.componentField as Component).Attributes)
                                {
                                    if (oddImpedanceAttribute.Name == "Zo")
                                    {
                                        if (attribute.Value == oddImpedanceAttribute.Value)
                                        {
                                            this.hasError = true;
                                            this.error += "ZeCannotEqualZo";
                                            break;
                                        }

                                        if (oddImpedanceAttribute.Value.Magnitude > (attribute.Value.Magnitude))
                                        {
                                            this.hasError = true;
                                            this.error += "ZeGreaterThanZo";
                                            break;
                                        }

                                        if (oddImpedanceAttribute.Value.Magnitude <= 0)
                                        {
                                            this.hasError = true;
                                            this.error += "ZoGreaterThan0";
                                            break;
                                        }

                                        break;
                                    }
                                }

                                if (attribute.Value.Magnitude <= 0)
                                {
                                    this.hasError = true;
                                    this.error += "ZoGreaterThan0";
                                    return;
                                }

                                break;
                            }
                        }
                        break;

                    // A finger count below 2 fails; the code is appended without returning, so the
                    // switch still finishes.
                    case "MS_INTERDIGITALCAPACITOR":
                        foreach (Attribute attribute in (this.componentField as Component).Attributes)
                        {
                            if (attribute.Name == "NFinger")
                            {
                                if (attribute.Value.Magnitude < 2)
                                {
                                    this.hasError = true;
                                    this.error += "NumberofFingersGreaterThan1";
                                }
                            }
                        }
                        break;

                    // A turn count below 1 fails, again without returning.
                    case "MS_RECTANGULARINDUCTOR":
                        foreach (Attribute attribute in (this.componentField as Component).Attributes)
                        {
                            if (attribute.Name == "NTurn")
                            {
                                if (attribute.Value.Magnitude < 1)
                                {
                                    this.hasError = true;
                                    this.error += "NumberofTurnsGreaterThan0";
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
                #endregion //Peltania Validation Condition
            }
            finally
            {
                // Runs even when a rule returns early or an exception escapes, so listeners always
                // see the outcome of this run.
                this.OnPropertyChanged("HasError");
                this.OnPropertyChanged("Error");
            }
        }

        /// <summary>
        /// A lighter check that tests only isolation and negative lengths, with the same reset,
        /// early-return and notification pattern as Validate.
        /// </summary>
        public void ValidateGerber()
        {
            this.hasError = false; // reset
            this.error = string.Empty; //reset

            try
            {
                #region Peltania Validation Condition

                if (siblingsField.Count == 0)
                {
                    this.hasError = true;
                    this.error += "IsolatedIncomplete";
                    return;
                }

                if (this.componentField is Component)
                {
                    foreach (Attribute attribute in (this.componentField as Component).Attributes)
                    {

                        if (attribute.Uom.Unit == "m")
                        {
                            if (attribute.Value.Real < 0)
                            {
                                this.hasError = true;
                                this.error += "NegativeDimension";
                                return;
                            }
                        }

                    }
                }

                // Returning inside try still runs the finally block, so notifications are raised
                // on this path too.
                return;
                #endregion //Peltania Validation Condition
            }
            finally
            {
                this.OnPropertyChanged("HasError");
                this.OnPropertyChanged("Error");
            }
        }

        /// <summary>
        /// Re-points each connected wire's ends at the current node objects: an end that Equals a
        /// node in InternalNodes is replaced by that node, which matters after GetInternalNodes has
        /// swapped in new objects. Ends that match no node are left as they are.
        /// </summary>
        public void ResetWire()
        {
            for (int index = 0; index < connectedWires.Count; index++)
            {
                // IsSelected is captured before the end assignments and written back after them,
                // so whatever those setters do to it does not last.
                bool isSelected = connectedWires[index].IsSelected;
                foreach (SymbolNode node in internalNodes)
                {

                    if (connectedWires[index].Start.Equals(node))
                    {
                        connectedWires[index].Start = node;
                    }

                    if (connectedWires[index].End.Equals(node))
                    {
                        connectedWires[index].End = node;
                    }

                }
                connectedWires[index].IsSelected = isSelected;
            }
        }



        /// <summary>
        /// Polar-to-Cartesian helpers that take the angle in degrees and h as the length. Example:
        /// degree 90 and h 10 give an X of about 6e-16 rather than exactly 0, and a Y of 10.
        /// </summary>
        public double GetRelativePositionX(double degree, double h)
        {
            return Math.Cos(degree * Math.PI / 180) * h;
        }

        public double GetRelativePositionY(double degree, double h)
        {
            return Math.Sin(degree * Math.PI / 180) * h;
        }

        /// <summary>
        /// Collects the start and end node indexes of each connected wire whose two ends carry the
        /// same label.
        /// </summary>
        public List<int[]> GetShorted()
        {
            List<int[]> shorted = new List<int[]>();
            foreach (Wire w in connectedWires)
            {
                if (w.Start.Label == w.End.Label)
                {
                    // Pairs keep start-then-end order, so (0, 1) and (1, 0) are both kept.
                    int[] indexes = new int[2] { w.Start.Index, w.End.Index };
                    // Pairs are compared by their indexes, so each pair is added once.
                    if (!shorted.Any(s => s[0] == indexes[0] && s[1] == indexes[1]))
                    {
                        shorted.Add(indexes);
                    }
                }
            }
            return shorted;
        }

        /// <summary>
        /// Builds an expression by combining the matrix entries for every pairing of a row pair
        /// (Key i) with a column pair (Key j), after shifting each port index by rotationCount. The
        /// index argument is used only for data items. Example: a row Value of 0, a column Value of
        /// 1, rotationCount 2 and three directions read entry [2][0].
        /// </summary>
        public string GetYMatrix(int i, int j, int index)
        {
            string yMatrix = string.Empty;
            int rotationCount = 0;
            // size is the number of node directions; it bounds the direction rotation loop and the
            // modulo below.
            int size = componentField.NodeDirections.Count;
            List<double> directions = new List<double>();
            List<KeyValuePair<int, int>> columnPairs;
            foreach (double degree in componentField.NodeDirections)
            {
                directions.Add(degree);
            }

            // Rotates the node directions until the last one is at most 180 degrees, counting each
            // shift in rotationCount so a port index can be mapped onto the matrix row or column.
            // Example: directions {0, 180, 270} shift once to {270, 0, 180}, then once more
            // because 180 still counts, giving rotationCount 2. An empty NodeDirections throws
            // here, and a list where every direction is above 180 stops after one full turn.
            while (directions[directions.Count - 1] > 180 && rotationCount < size)
            {
                directions.Insert(0, directions[directions.Count - 1]);
                directions.RemoveAt(directions.Count - 1);
                rotationCount++;
            }

            if (directions[directions.Count - 1] >= 180)
            {
                directions.Insert(0, directions[directions.Count - 1]);
                directions.RemoveAt(directions.Count - 1);
                rotationCount++;
            }

            // A Key with no pairs yields no entries, and the method then returns the string 0.
            List<KeyValuePair<int, int>> rowPairs = (from p in this.yMatrixIndexes where p.Key == i select p).ToList<KeyValuePair<int, int>>();

            columnPairs = (from p in this.yMatrixIndexes where p.Key == j select p).ToList<KeyValuePair<int, int>>();
            foreach (KeyValuePair<int, int> row in rowPairs)
            {
                int m = (row.Value + rotationCount) % size;
                foreach (KeyValuePair<int, int> col in columnPairs)
                {
                    int m2 = (col.Value + rotationCount) % size;
                    string imped = string.Empty;
                    // Data items take the matrix set chosen by index from YMatrixValueList; other
                    // components are cast to Component and read its single YMatrixValue.
                    if ((this.componentField is DataItemBase))
                    {
                        imped = (this.componentField as DataItemBase).YMatrixValueList[index].Value[m][m2];
                    }
                    else
                    {
                        string[][] yMatrixValue = (this.componentField as Component).YMatrixValue;
                        imped = yMatrixValue[m][m2];
                    }

                    // The two zero spellings are compared as plain text, so only those exact
                    // strings are skipped. The first non-zero entry starts the result, and later
                    // entries are joined with ExpressionHelper.AppendExpression.
                    if (!(imped == "0") && !(imped == "(0)+(0)*j"))
                    {
                        if (yMatrix == string.Empty)
                        {
                            yMatrix = imped;
                        }
                        else
                        {
                            yMatrix += ExpressionHelper.AppendExpression(imped);
                        }
                    }
                }
            }
            // An empty result is reported as the string 0, so callers always get an expression.
            if (yMatrix == string.Empty)
            {
                return "0";
            }
            return yMatrix;
        }

        /// <summary>
        /// Uses the same direction rotation and pair lookup as GetYMatrix, but returns a symbolic
        /// name instead of values: the label followed by 1-based row and column digits. Example:
        /// label L1 with m 0 and m2 1 gives L1_{12}. With no pairs the result is 0.
        /// </summary>
        public string GetYMatrixNotation(int i, int j)
        {
            string yMatrix = "0";
            int rotationCount = 0;
            int size = componentField.NodeDirections.Count;
            List<double> directions = new List<double>();
            List<KeyValuePair<int, int>> columnPairs;
            foreach (double degree in componentField.NodeDirections)
            {
                directions.Add(degree);
            }

            while (directions[directions.Count - 1] > 180 && rotationCount < size)
            {
                directions.Insert(0, directions[directions.Count - 1]);
                directions.RemoveAt(directions.Count - 1);
                rotationCount++;
            }

            if (directions[directions.Count - 1] >= 180)
            {
                directions.Insert(0, directions[directions.Count - 1]);
                directions.RemoveAt(directions.Count - 1);
                rotationCount++;
            }

            List<KeyValuePair<int, int>> rowPairs = (from p in this.yMatrixIndexes where p.Key == i select p).ToList<KeyValuePair<int, int>>();

            columnPairs = (from p in this.yMatrixIndexes where p.Key == j select p).ToList<KeyValuePair<int, int>>();
            foreach (KeyValuePair<int, int> row in rowPairs)
            {
                int m = (row.Value + rotationCount) % size;
                foreach (KeyValuePair<int, int> col in columnPairs)
                {
                    int m2 = (col.Value + rotationCount) % size;
                    string imped = (this.componentField as Component).YMatrixValue[m][m2];
                    yMatrix += ExpressionHelper.AppendExpression(imped);
                    // Each pass overwrites yMatrix, so with several pairs the name reflects the
                    // last pair visited.
                    yMatrix = Label + "_{" + (m + 1) + (m2 + 1) + "}";
                }
            }
            return yMatrix;
        }

        /// <summary>
        /// Straight-line distance between two points.
        /// </summary>
        private double CalculateLength(Position point1, Position point2)
        {
            double dx = point1.X - point2.X;
            double dy = point1.Y - point2.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Keeps Siblings in step with Children. Only the first item of an Add or Remove event is
        /// handled, and other actions, such as the Reset raised by Clear, leave Siblings unchanged.
        /// </summary>
        private void children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    if (e.NewItems[0] == null) return;
                    ElectronicObject childComponent = (e.NewItems[0] as Symbol).Component;
                    // The child's component joins Siblings only when no sibling has the same
                    // label, so two children with equal labels give one entry.
                    if (siblingsField.Where(f => f.Label == childComponent.Label).Count() == 0)
                    {
                        siblingsField.Add(childComponent);
                        this.OnPropertyChanged("Siblings");
                    }

                    // Find the node of this symbol closest to the new child.
                    if (!(this.componentField is Port))
                    {
                        // Port components skip this scan. Others look for the virtual node nearest
                        // the child's center, starting from a distance threshold of 10000 and
                        // reading VirtualNodes afresh on each access.
                        double closestDistance = 10000;
                        Position childPosition = (e.NewItems[0] as Symbol).CenterPoint;
                        for (int i = 0; i < this.VirtualNodes.Length; i++)
                        {
                            Position tempPoint = new Position(this.VirtualNodes[i].X, this.VirtualNodes[i].Y);
                            double distance = CalculateLength(tempPoint, childPosition);
                            if (distance < closestDistance)
                            {
                                closestDistance = distance;
                                double closestDegree = this.componentField.NodeDirections[i];
                            }
                        }
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:

                    string childLabel = (e.OldItems[0] as Symbol).Component.Label;
                    // Walks backwards so that RemoveAt does not shift items not yet checked; every
                    // sibling with the child's label is removed, with one notification per
                    // removal.
                    for (int index = siblingsField.Count - 1; index >= 0; index--)
                    {
                        if (siblingsField[index].Label.Equals(childLabel))
                        {
                            siblingsField.RemoveAt(index);
                            this.OnPropertyChanged("Siblings");
                        }
                    }

                    break;
            }
        }
    }
}

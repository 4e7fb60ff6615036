/*
 * Turns a wire's start and end points into one or two axis-aligned segments according to the
 * PathMode given at construction. Points that share an X or a Y give one straight segment;
 * otherwise an L-shaped pair is built, with the horizontal or vertical leg first as the caller
 * asks. Outside ShortestLine, the chosen L is tested against a square box around each non-port
 * symbol in Symbols, and the other L is used if the first one crosses a box. Symbols raises
 * PropertyChanged so bound views can follow a replacement.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Peltania.Electronics
{
    public class Navigator : System.ComponentModel.INotifyPropertyChanged
    {
        private PathMode mode;
        private System.Collections.ObjectModel.ObservableCollection<Symbol> symbolsField;

        /// <summary>
        /// Assigning the same collection instance again raises nothing; while the field is null,
        /// any assignment, including null, raises a notification.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Symbol> Symbols
        {
            get
            {
                return this.symbolsField;
            }
            set
            {
                if ((this.symbolsField != null))
                {
                    if ((this.symbolsField.Equals(value) != true))
                    {
                        this.symbolsField = value;
                        this.OnPropertyChanged("Symbols");
                    }
                }
                else
                {
                    this.symbolsField = value;
                    this.OnPropertyChanged("Symbols");
                }
            }
        }


        public Navigator(PathMode mode)
        {
            this.mode = mode;
        }

        private double GetMinX(WirePath path)
        {
            return Math.Min(path.X1, path.X2);
        }

        private double GetMaxX(WirePath path)
        {
            return Math.Max(path.X1, path.X2);
        }

        private double GetMinY(WirePath path)
        {
            return Math.Min(path.Y1, path.Y2);
        }

        private double GetMaxY(WirePath path)
        {
            return Math.Max(path.Y1, path.Y2);
        }

        /// <summary>
        /// A Rect's corners may come in any order, so the minimum and maximum are taken across all
        /// four.
        /// </summary>
        private double GetMinX(Rect rect)
        {
            return Math.Min(Math.Min(Math.Min(rect.X1, rect.X2), rect.X3), rect.X4);
        }

        private double GetMaxX(Rect rect)
        {
            return Math.Max(Math.Max(Math.Max(rect.X1, rect.X2), rect.X3), rect.X4);
        }

        private double GetMinY(Rect rect)
        {
            return Math.Min(Math.Min(Math.Min(rect.Y1, rect.Y2), rect.Y3), rect.Y4);
        }

        private double GetMaxY(Rect rect)
        {
            return Math.Max(Math.Max(Math.Max(rect.Y1, rect.Y2), rect.Y3), rect.Y4);
        }

        /// <summary>
        /// Returns an empty array for a PathMode not handled below; equal start and end give one
        /// zero-length segment.
        /// </summary>
        public WirePath[] GetPaths(WireDirection direction, Position start, Position end)
        {
            List<WirePath> waypoints = new List<WirePath>();
            switch (mode)
            {
                case PathMode.ShortestLine:
                    if (start.X.Equals(end.X))
                    {
                        waypoints.Add(new WirePath(start, end));
                    }
                    else if (start.Y.Equals(end.Y))
                    {
                        waypoints.Add(new WirePath(start, end));
                    }
                    else
                    {
                        List<WirePath> result = new List<WirePath>();
                        if (direction == WireDirection.HorizontalFirst)
                        {
                            result = GetHorizontalLPaths(start, end);
                        }
                        else
                        {
                            result = GetVerticalLPaths(start, end);
                        }
                        foreach (var path in result)
                        {
                            waypoints.Add(path);
                        }
                    }
                    break;
                case PathMode.NoCutThrough:
                    if (start.X.Equals(end.X))
                    {
                        waypoints.Add(new WirePath(start, end));
                    }
                    else if (start.Y.Equals(end.Y))
                    {
                        waypoints.Add(new WirePath(start, end));
                    }
                    else
                    {
                        List<WirePath> result = new List<WirePath>();
                        result = direction == WireDirection.HorizontalFirst ? GetHorizontalLPaths(start, end) : GetVerticalLPaths(start, end);
                        // The fallback L is used without being tested again, so it may still cross
                        // a symbol. NoCutThrough and AllSnapToGrid run the same logic.
                        if (IsOverlap(result))
                        {
                            result = direction == WireDirection.HorizontalFirst ? GetVerticalLPaths(start, end) : GetHorizontalLPaths(start, end);
                        }
                        foreach (var path in result)
                        {
                            waypoints.Add(path);
                        }
                    }
                    break;
                case PathMode.AllSnapToGrid:
                    if (start.X.Equals(end.X))
                    {
                        waypoints.Add(new WirePath(start, end));
                    }
                    else if (start.Y.Equals(end.Y))
                    {
                        waypoints.Add(new WirePath(start, end));
                    }
                    else
                    {
                        List<WirePath> result = new List<WirePath>();
                        result = direction == WireDirection.HorizontalFirst ? GetHorizontalLPaths(start, end) : GetVerticalLPaths(start, end);
                        if (IsOverlap(result))
                        {
                            result = direction == WireDirection.HorizontalFirst ? GetVerticalLPaths(start, end) : GetHorizontalLPaths(start, end);
                        }
                        foreach (var path in result)
                        {
                            waypoints.Add(path);
                        }
                    }
                    break;
                default:
                    break;
            }
            return waypoints.ToArray();
        }


        /// <summary>
        /// Example: start (0,0) and end (10,20) give (0,0)-(10,0) then (10,0)-(10,20), with the
        /// corner at (end.X, start.Y).
        /// </summary>
        private List<WirePath> GetHorizontalLPaths(Position start, Position end)
        {
            return new List<WirePath>(){
                new WirePath(start.X, start.Y, end.X, start.Y),
                new WirePath(end.X, start.Y, end.X, end.Y)
            };
        }

        /// <summary>
        /// With the same points this gives (0,0)-(0,20) then (0,20)-(10,20), with the corner at
        /// (start.X, end.Y).
        /// </summary>
        private List<WirePath> GetVerticalLPaths(Position start, Position end)
        {
            return new List<WirePath>(){
                new WirePath(start.X, start.Y, start.X, end.Y),
                new WirePath(start.X, end.Y, end.X, end.Y)
            };
        }

        /// <summary>
        /// Symbols must be set first, or ToList throws on null. Ports are skipped, and the scan
        /// stops at the first symbol that any segment hits.
        /// </summary>
        private bool IsOverlap(List<WirePath> paths)
        {
            bool result = false;
            foreach (var symbol in symbolsField.ToList())
            {
                if (symbol.Component is Port)
                    continue;
                foreach (var path in paths.ToList())
                {
                    Rect rect = new Rect(symbol.CenterPoint);
                    result |= IsOverlap(path, rect);
                }
                if (result)
                {
                    return true;
                }
            }
            return result;
        }

        /// <summary>
        /// Counts a hit only when the segment covers the box's whole extent along its own axis and
        /// its fixed coordinate lies within the box's other extent. Example: (0,50)-(100,50)
        /// against a symbol centred at (40,40) gives a box with X 22 to 58 and Y 22 to 58, so it
        /// hits; a segment ending at X 30 would not. Diagonal segments never hit.
        /// </summary>
        private bool IsOverlap(WirePath path, Rect rect)
        {
            if (path.Y1 == path.Y2)
            {
                if ((GetMinX(rect) >= GetMinX(path) && GetMaxX(rect) <= GetMaxX(path)) && path.Y1 <= GetMaxY(rect) && path.Y1 >= GetMinY(rect))
                {
                    return true;
                }
            }
            else if (path.X1 == path.X2)
            {
                if ((GetMinY(rect) >= GetMinY(path) && GetMaxY(rect) <= GetMaxY(path)) && path.X1 <= GetMaxX(rect) && path.X1 >= GetMinX(rect))
                {
                    return true;
                }
            }
            return false;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the handler first means a subscriber removed between the null test and the call
        /// cannot cause a call on null.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if ((handler != null))
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

/*
 * Routes wires on a 9-unit grid and pushes overlapping symbols apart. Add stores each symbol's
 * outline, plus an inner ring inset by one step, as labelled grid points in CoorFlags. Route first
 * records the grid points of every existing wire. It then runs an A* search between two
 * SymbolNodes that avoids those flags and other pins and penalises turns and wire crossings,
 * turning the result into one WirePath per step. When the search yields nothing, Route falls back
 * to a straight or two-segment elbow. Align side-steps a symbol away from any neighbour's enlarged
 * rectangle and snaps it to the grid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
namespace Peltania.Electronics
{
    public class Pathfinder
    {
        /// <summary>
        /// Grid step used for routing, flag spacing and snapping. The literal 9 and 18 in the
        /// rectangle code below equal one and two of these steps.
        /// </summary>
        private const double ZoC = 9;
        /// <summary>
        /// Extra gap SideStep adds on top of one step, so each move clears the measured overlap by
        /// ZoC + 3 = 12 units.
        /// </summary>
        private const double SideStepMargin = 3;

        private CircuitDiagram diagram;

        /// <summary>
        /// Rebuilt by RecordWires at the start of each Route. It is null before the first Route, so
        /// IsOverlap(Position) relies on that call order.
        /// </summary>
        private List<Position> wireCoords;

        /// <summary>
        /// Each entry pairs a symbol label, or that label plus "-in" for the inner ring, with one
        /// point on the symbol's outline. A label appears many times, and corner points appear
        /// twice because two edges share them.
        /// </summary>
        public List<KeyValuePair<string, Position>> CoorFlags { get; set; }

        public Pathfinder(CircuitDiagram diagram)
        {
            this.CoorFlags = new List<KeyValuePair<string, Position>>();
            this.diagram = diagram;
        }

        #region Coordinate Handling

        /// <summary>
        /// Adds points from start every ZoC units up to and including length: along X when
        /// direction is true, along Y otherwise. With length 36 it adds offsets 0, 9, 18, 27 and
        /// 36. With length 40 it stops at 36, so the far corner is not flagged. A length of 0 adds
        /// only start, and a negative length adds nothing.
        /// </summary>
        private void FlagBorder(string name, Position start, double length, bool direction)
        {
            int step = Convert.ToInt32(Pathfinder.ZoC);
            int counter = 0;
            while (counter <= length)
            {
                if (direction)
                {
                    Position pos = new Position(start.X + counter, start.Y);
                    KeyValuePair<string, Position> newPair = new KeyValuePair<string, Position>(name, pos);
                    this.CoorFlags.Add(newPair);
                }
                else
                {
                    Position pos = new Position(start.X, start.Y + counter);
                    KeyValuePair<string, Position> newPair = new KeyValuePair<string, Position>(name, pos);
                    this.CoorFlags.Add(newPair);
                }
                counter += step;
            }
        }

        /// <summary>
        /// Builds each symbol's block rectangle, enlarged by 9 on every side and keyed by its
        /// label. FindOverlap tests against these rectangles, which keeps symbols at least one step
        /// apart.
        /// </summary>
        private List<KeyValuePair<string, Rectangle>> FormSymbolRects()
        {
            List<KeyValuePair<string, Rectangle>> rects = new List<KeyValuePair<string, Rectangle>>();
            foreach (Symbol symbol in diagram.Symbols)
            {
                // FreeNode symbols contribute no rectangle, so other symbols are never pushed away
                // from them.
                if (!(symbol.Component is FreeNode))
                {
                    Rectangle rect;
                    // Height and Width is switched if rotated.
                    if (symbol.Rotation == 90 || symbol.Rotation == 270)
                        rect = new Rectangle(Convert.ToInt32(symbol.X - 9), Convert.ToInt32(symbol.Y - 9), symbol.Component.BlockHeight + 18, symbol.Component.BlockWidth + 18);
                    else
                        rect = new Rectangle(Convert.ToInt32(symbol.X - 9), Convert.ToInt32(symbol.Y - 9), symbol.Component.BlockWidth + 18, symbol.Component.BlockHeight + 18);
                    rects.Add(new KeyValuePair<string, Rectangle>(symbol.Label, rect));
                }
            }
            return rects;
        }

        private void Remove(string name)
        {
            // Matches are collected first because removing from CoorFlags while foreach enumerates
            // it throws InvalidOperationException.
            List<KeyValuePair<string, Position>> removal = new List<KeyValuePair<string, Position>>();
            foreach (KeyValuePair<string, Position> pair in this.CoorFlags)
            {
                if (pair.Key == name || pair.Key == name + "-in")
                    removal.Add(pair);
            }
            foreach (KeyValuePair<string, Position> pair in removal)
                this.CoorFlags.Remove(pair);
        }

        /// <summary>
        /// Moves the points keyed by the bare label and the "-in" inner ring that Add(Symbol)
        /// creates under the same label. The edit only has effect if Position is a reference type.
        /// </summary>
        private void Offset(string name, double x, double y)
        {
            foreach (KeyValuePair<string, Position> pair in this.CoorFlags)
            {
                if (pair.Key == name || pair.Key == name + "-in")
                {
                    pair.Value.X += x;
                    pair.Value.Y += y;
                }
            }
        }

        /// <summary>
        /// Walks a segment one unit at a time, starting from its smaller X and Y and covering
        /// Length offsets. It collects every flag lying on those points; the end offset Length
        /// itself is not tested.
        /// </summary>
        private List<KeyValuePair<string, Position>> FindOverlaps(WirePath path)
        {
            List<KeyValuePair<string, Position>> pairs = new List<KeyValuePair<string, Position>>();
            double x = Math.Min(path.X1, path.X2);
            double y = Math.Min(path.Y1, path.Y2);
            if (path.IsHorizontal)
            {
                for (int x0 = 0; x0 < path.Length; x0++)
                {
                    Position pos = new Position(x + x0, y);
                    pairs.AddRange(this.CoorFlags.FindAll(f => f.Value.X == pos.X && f.Value.Y == pos.Y));
                }
            }
            else
            {
                for (int y0 = 0; y0 < path.Length; y0++)
                {
                    Position pos = new Position(x, y + y0);
                    pairs.AddRange(this.CoorFlags.FindAll(f => f.Value.X == pos.X && f.Value.Y == pos.Y));
                }
            }
            return pairs;
        }
        #endregion

        #region Pathfinding

        /// <summary>
        /// Blocks a neighbour that is another pin of the start or end symbol, or a flag of some
        /// other symbol. The start and end positions are always open, so the search can leave and
        /// arrive.
        /// </summary>
        private bool IsOverlap(Position pos, SymbolNode start, SymbolNode end)
        {
            if ((pos.X == start.Position.X && pos.Y == start.Position.Y) ||
                (pos.X == end.Position.X && pos.Y == end.Position.Y))
                return false;

            foreach (SymbolNode node in start.Parent.InternalNodes)
            {
                if (node.Position.X == pos.X && node.Position.Y == pos.Y && node != start)
                    return true;
            }
            foreach (SymbolNode node in end.Parent.InternalNodes)
            {
                if (node.Position.X == pos.X && node.Position.Y == pos.Y && node != end)
                    return true;
            }

            List<KeyValuePair<string, Position>> overlaps;
            overlaps = this.CoorFlags.FindAll(f => f.Value.X == pos.X && f.Value.Y == pos.Y);

            // When any flag here carries the start's or end's own bare label, every flag at this
            // point is ignored, so a wire may cross its own symbol's outer border. "-in" keys
            // never match, so an inner-ring point with no bare-label flag on it still blocks.
            if (overlaps.Any(f => f.Key == start.Parent.Label || f.Key == end.Parent.Label))
                overlaps.Clear();

            if (overlaps.Count == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Returns true when pos lies on a recorded wire point. RecordWires leaves out each wire's
        /// end nodes, so shared pins do not count here.
        /// </summary>
        private bool IsOverlap(Position pos)
        {
            foreach (Position wirePoint in this.wireCoords)
            {
                if (pos.X == wirePoint.X && pos.Y == wirePoint.Y)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first other symbol whose enlarged rectangle intersects this symbol's
        /// enlarged rectangle. When none does, it returns a default pair with a null Key, which is
        /// what callers test. Symbols are compared by label, so two symbols with the same label
        /// never register as overlapping.
        /// </summary>
        private KeyValuePair<string, Rectangle> FindOverlap(Symbol symbol)
        {
            KeyValuePair<string, Rectangle> pair = new KeyValuePair<string, Rectangle>();
            Rectangle symbolRect;
            if (symbol.Rotation == 90 || symbol.Rotation == 270)
                symbolRect = new Rectangle(Convert.ToInt32(symbol.X - 9), Convert.ToInt32(symbol.Y - 9), symbol.Component.BlockHeight + 18, symbol.Component.BlockWidth + 18);
            else
                symbolRect = new Rectangle(Convert.ToInt32(symbol.X - 9), Convert.ToInt32(symbol.Y - 9), symbol.Component.BlockWidth + 18, symbol.Component.BlockHeight + 18);

            foreach (KeyValuePair<string, Rectangle> other in FormSymbolRects())
            {
                if (symbol.Label != other.Key && symbolRect.IntersectsWith(other.Value))
                {
                    pair = other;
                    break;
                }
            }

            return pair;
        }

        /// <summary>
        /// Snaps to the nearest multiple of ZoC. For example, 40 / 9 = 4.44 rounds to 4, giving 36.
        /// Math.Round sends halves to the even neighbour: 22.5 (2.5 steps) gives 18, and 31.5 (3.5
        /// steps) gives 36.
        /// </summary>
        private double RoundToStepSize(double x)
        {
            return Math.Round(x / ZoC) * ZoC;
        }

        /// <summary>
        /// Pushes the symbol away from rect along one axis until FindOverlap finds no overlap with
        /// any symbol, then snaps it to the grid. The same Symbol instance is changed and returned.
        /// </summary>
        private Symbol SideStep(Symbol symbol, KeyValuePair<string, Rectangle> rect)
        {
            double rect_x = rect.Value.X;
            double rect_y = rect.Value.Y;

            double sym_x = symbol.X;
            double sym_y = symbol.Y;
            // Height and Width is switched if rotated, as in FindOverlap.
            bool turned = symbol.Rotation == 90 || symbol.Rotation == 270;
            double sym_width = turned ? symbol.Component.BlockHeight : symbol.Component.BlockWidth;
            double sym_height = turned ? symbol.Component.BlockWidth : symbol.Component.BlockHeight;

            double rect_width = rect.Value.Width;
            double rect_height = rect.Value.Height;

            // These gaps are measured once, against rect's enlarged corner, and reused for every
            // move in the loop below.
            double diff_x = Math.Abs(sym_x - rect_x);
            double diff_y = Math.Abs(sym_y - rect_y);

            // An axis moves only when its gap exceeds two steps (18). If neither does, the larger
            // gap picks the axis, and a tie goes to Y. For example, a symbol at (100,100) against
            // a rect at (110,95) gives diff_x 10 and diff_y 5, so only X moves.
            int x_direction = (diff_x > ZoC * 2) ? 1 : 0;
            int y_direction = (diff_y > ZoC * 2) ? 1 : 0;

            if (x_direction == 0 && y_direction == 0) // Both within span.
            {
                if (diff_x > diff_y)
                    x_direction = 1;
                else
                    y_direction = 1;
            }

            // Each pass tests against every symbol, not only rect, so a move into a third symbol
            // causes another step.
            while (this.FindOverlap(symbol).Key != null)
            {
                // The quadrant sets the sign. A symbol above or left of rect moves further up or
                // left by its own size; otherwise it moves down or right by rect's size.
                // Continuing the example, 100 ≤ 110 and 100 ≥ 95 select the second branch, so a
                // 36-wide block gets X = 100 − (36 − 10 + 9 + 3) = 62, and Y stays.
                if (sym_x <= rect_x && sym_y <= rect_y)
                {
                    symbol.X = sym_x - (sym_width - diff_x + ZoC + SideStepMargin) * x_direction;
                    symbol.Y = sym_y - (sym_height - diff_y + ZoC + SideStepMargin) * y_direction;
                }
                else if (sym_x <= rect_x && sym_y >= rect_y)
                {
                    symbol.X = sym_x - (sym_width - diff_x + ZoC + SideStepMargin) * x_direction;
                    symbol.Y = sym_y + (rect_height - diff_y + ZoC + SideStepMargin) * y_direction;
                }
                else if (sym_x >= rect_x && sym_y <= rect_y)
                {
                    symbol.X = sym_x + (rect_width - diff_x + ZoC + SideStepMargin) * x_direction;
                    symbol.Y = sym_y - (sym_height - diff_y + ZoC + SideStepMargin) * y_direction;
                }
                else if (sym_x >= rect_x && sym_y >= rect_y)
                {
                    symbol.X = sym_x + (rect_width - diff_x + ZoC + SideStepMargin) * x_direction;
                    symbol.Y = sym_y + (rect_height - diff_y + ZoC + SideStepMargin) * y_direction;
                }
                sym_x = symbol.X;
                sym_y = symbol.Y;
            }

            // Snapping happens after the loop, and Align calls FindOverlap again once this
            // returns.
            symbol.X = RoundToStepSize(symbol.X);
            symbol.Y = RoundToStepSize(symbol.Y);
            return symbol;
        }

        /// <summary>
        /// Returns the straight-line distance rounded to 4 decimals; for example, (0,0) to (27,36)
        /// gives 45.
        /// </summary>
        private double Pythagoras(Position start, Position end)
        {
            double diff_x = Math.Abs(start.X - end.X);
            double diff_y = Math.Abs(start.Y - end.Y);

            return Math.Round(Math.Sqrt((Math.Pow(diff_x, 2) + Math.Pow(diff_y, 2))), 4);
        }

        /// <summary>
        /// Runs A* over four neighbours one ZoC apart. It returns the route's points ordered from
        /// end back to start. The list is empty when the open set runs out or 1000 candidates are
        /// expanded without reaching end.
        /// </summary>
        private List<Position> Astar(SymbolNode start, SymbolNode end)
        {
            List<AstarPosition> openSet = new List<AstarPosition>();
            List<AstarPosition> closedSet = new List<AstarPosition>();
            List<Position> series = new List<Position>();
            int iterations = 0;

            // Bearing Multi marks the origin, so the first step is never treated as a turn. Score
            // is left at 0, which cannot matter while this is the only open entry.
            AstarPosition node = new AstarPosition()
            {
                Bearing = PinSide.Multi,
                Cost = 0,
                Heuristic = this.Pythagoras(start.Position, end.Position),
                Position = start.Position
            };

            openSet.Add(node);

            while (openSet.Count > 0)
            {

                // The open set is fully re-sorted on every pass. OrderBy is stable, so entries
                // with equal scores are taken in insertion order.
                openSet = openSet.OrderBy(f => f.Score).ToList();
                AstarPosition candidate = openSet[0];

                // The goal is tested when a node leaves the open set, not when it is generated, so
                // the route returned is the lowest-scoring one that reaches end.
                if (candidate.Position.X == end.Position.X && candidate.Position.Y == end.Position.Y)
                {
                    // Following the Parent links builds the list end-first, so start's position
                    // comes last.
                    AstarPosition curr = candidate;
                    series.Add(curr.Position);
                    while (curr.Parent != null)
                    {
                        series.Add(curr.Parent.Position);
                        curr = curr.Parent;
                    }
                    break;
                }

                List<Position> neighbours = new List<Position>();
                Position left = new Position(candidate.Position.X - ZoC, candidate.Position.Y);
                Position right = new Position(candidate.Position.X + ZoC, candidate.Position.Y);
                Position top = new Position(candidate.Position.X, candidate.Position.Y - ZoC);
                Position bottom = new Position(candidate.Position.X, candidate.Position.Y + ZoC);
                neighbours.Add(left);
                neighbours.Add(right);
                neighbours.Add(top);
                neighbours.Add(bottom);

                foreach (Position pos in neighbours)
                {
                    bool onWire = false;

                    // End or Start Pos Inside Closed Set, Overlapping Restricted Zones, On Nodes.
                    if (closedSet.Any(f => f.Position.X == pos.X && f.Position.Y == pos.Y) || this.IsOverlap(pos, start, end))
                    {
                        continue;
                    }
                    else if (this.IsOverlap(pos))
                    {
                        // Stepping onto one wire point is allowed, but a second one in a row is
                        // not, so a route can cross a wire but never run along it.
                        onWire = true;
                        if (candidate.OnWire)
                            continue;
                    }

                    // The bearing is the direction from candidate to pos. For example, (18,9) to
                    // (27,9) gives diff (9,0), which is Right. Multi remains only when diff is not
                    // an exact grid step.
                    PinSide bearing = PinSide.Multi;
                    Position diff = Calculator.Subtract(pos, candidate.Position);

                    if (diff.X == ZoC && diff.Y == 0)
                        bearing = PinSide.Right;
                    else if (diff.X == -ZoC && diff.Y == 0)
                        bearing = PinSide.Left;
                    else if (diff.X == 0 && diff.Y == ZoC)
                        bearing = PinSide.Bottom;
                    else if (diff.X == 0 && diff.Y == -ZoC)
                        bearing = PinSide.Top;

                    double heuristic = this.Pythagoras(pos, end.Position);
                    // Each step adds ZoC, so cost is 9 per step taken.
                    double cost = ZoC + candidate.Cost;
                    double penalty = 0;

                    if (onWire)
                        // If went through a wire, add halves of the heuristic.
                        penalty = heuristic / 2;
                    else if (pos.X == end.Position.X || pos.Y == end.Position.Y)
                        // If in same line as the end, no penalty.
                        penalty = 0;
                    else if (pos.X == start.Position.X || pos.Y == start.Position.Y)
                        // If in same line as the start, no penalty.
                        penalty = 0;
                    else if (bearing == candidate.Bearing)
                        // If in same bearing as parent, no penalty.
                        penalty = 0;
                    else if (candidate.Bearing == PinSide.Multi)
                        // If parent is the Node Origin, no penalty.
                        penalty = 0;
                    else
                        // Add halves of the heuristic penalty if there is a recorded bearing penalty.
                        penalty = heuristic / 2;

                    // Penalties add up along the route: a child inherits its parent's total, so an
                    // early turn keeps weighing on every later node. A turn where the heuristic is
                    // 45 adds 22.5.
                    penalty += candidate.Penalty;

                    // For example, the second straight step out of start, with heuristic 36 and no
                    // penalty, scores 18 + 36 = 54.
                    double score = cost + heuristic + penalty;
                    // An existing open entry at this point is replaced only by a strictly lower
                    // score. Its OnWire and Heuristic keep the values it was created with.
                    AstarPosition open = openSet.Where(f => f.Position.X == pos.X && f.Position.Y == pos.Y).FirstOrDefault();
                    if (open != null)
                    {
                        if (score < open.Score) {
                            open.Score = score;
                            open.Cost = cost;
                            open.Bearing = bearing;
                            open.Parent = candidate;
                            open.Penalty = penalty;
                        }
                    }
                    else
                    {
                        AstarPosition attempt = new AstarPosition()
                        {
                            Bearing = bearing,
                            Cost = cost,
                            Heuristic = heuristic,
                            Position = pos,
                            Parent = candidate,
                            Score = score,
                            OnWire = onWire,
                            Penalty = penalty
                        };
                        openSet.Add(attempt);
                    }
                }

                // The candidate moves to the closed set after all four neighbours are scored, so
                // it is never expanded again.
                closedSet.Add(candidate);
                openSet.Remove(candidate);

                iterations += 1;
                // After 1000 expansions series is still empty, so Route falls back to
                // ShortestPath.
                if (iterations == 1000)
                {
                    return series;
                }
            }
            return series;
        }

        /// <summary>
        /// Joins consecutive points into segments: n points give n − 1 WirePaths, each one step
        /// long when the points come from Astar. Zero or one point gives no segments.
        /// </summary>
        private List<WirePath> FormPaths(List<Position> pathPoints)
        {
            List<WirePath> paths = new List<WirePath>();
            for (int i = 0; i < pathPoints.Count - 1; i++)
            {
                paths.Add(new WirePath(pathPoints[i], pathPoints[i + 1]));
            }
            return paths;
        }
        /// <summary>
        /// Returns one straight segment when the endpoints share X or Y exactly, otherwise an
        /// elbow. For example, (0,0) to (27,18) with HorizontalFirst gives (0,0)-(27,0) then
        /// (27,0)-(27,18). Any other direction value gives (0,0)-(0,18) then (0,18)-(27,18).
        /// </summary>
        private List<WirePath> ShortestPath(WireDirection direction, Position start, Position end)
        {
            List<WirePath> paths = new List<WirePath>();
            if (start.X.Equals(end.X))
            {
                paths.Add(new WirePath(start, end));
                return paths;
            }
            else if (start.Y.Equals(end.Y))
            {
                paths.Add(new WirePath(start, end));
                return paths;
            }

            switch (direction)
            {
                case WireDirection.HorizontalFirst:
                    paths.Add(new WirePath(start.X, start.Y, end.X, start.Y));
                    paths.Add(new WirePath(end.X, start.Y, end.X, end.Y));
                    break;
                default:
                    paths.Add(new WirePath(start.X, start.Y, start.X, end.Y));
                    paths.Add(new WirePath(start.X, end.Y, end.X, end.Y));
                    break;
            }
            return paths;
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// Gives CoorFlags a new empty list, whereas Clear empties the current one. Anyone still
        /// holding the old list keeps its contents after Reset.
        /// </summary>
        public void Reset()
        {
            this.CoorFlags = new List<KeyValuePair<string, Position>>();
        }

        /// <summary>
        /// Flags the block outline from three corners: top-left point1 gives the top and left
        /// edges, bottom-left point2 the bottom edge, and top-right point3 the right edge. The same
        /// is then done under label + "-in" for a ring inset by ZoC.
        /// </summary>
        public void Add(Symbol symbol)
        {
            double rotation = symbol.Rotation;
            if (rotation == 90 || rotation == 270)
            {
                // At 90 or 270 degrees, BlockHeight runs along X. For example, centre (45,45) with
                // BlockWidth 18 and BlockHeight 36 gives point1 (27,36), point2 (27,54) and point3
                // (63,36). The block sizes feed Rectangle's int parameters, so /2 truncates odd
                // sizes.
                Position point1 = new Position(symbol.CenterPoint.X - symbol.Component.BlockHeight / 2, symbol.CenterPoint.Y - symbol.Component.BlockWidth / 2);
                Position point2 = new Position(symbol.CenterPoint.X - symbol.Component.BlockHeight / 2, symbol.CenterPoint.Y + symbol.Component.BlockWidth / 2);
                Position point3 = new Position(symbol.CenterPoint.X + symbol.Component.BlockHeight / 2, symbol.CenterPoint.Y - symbol.Component.BlockWidth / 2);

                Position point1inpoint = new Position(symbol.CenterPoint.X - symbol.Component.BlockHeight / 2 + Pathfinder.ZoC, symbol.CenterPoint.Y - symbol.Component.BlockWidth / 2 + Pathfinder.ZoC);
                Position point2inpoint = new Position(symbol.CenterPoint.X - symbol.Component.BlockHeight / 2 + Pathfinder.ZoC, symbol.CenterPoint.Y + symbol.Component.BlockWidth / 2 - Pathfinder.ZoC);
                Position point3inpoint = new Position(symbol.CenterPoint.X + symbol.Component.BlockHeight / 2 - Pathfinder.ZoC, symbol.CenterPoint.Y - symbol.Component.BlockWidth / 2 + Pathfinder.ZoC);

                double width = symbol.Component.BlockWidth;
                double height = symbol.Component.BlockHeight;
                double zoc2 = Pathfinder.ZoC * 2;

                string label = symbol.Label;
                string inLabel = symbol.Label + "-in";

                this.FlagBorder(label, point1, height, true);
                this.FlagBorder(label, point1, width, false);
                this.FlagBorder(label, point2, height, true);
                this.FlagBorder(label, point3, width, false);

                // Inner lengths shrink by 2·ZoC. In the example, width 18 becomes 0, so the inner
                // Y edges collapse to single points. A size below 18 gives a negative length and
                // adds no inner points on that edge.
                this.FlagBorder(inLabel, point1inpoint, height - zoc2, true);
                this.FlagBorder(inLabel, point1inpoint, width - zoc2, false);
                this.FlagBorder(inLabel, point2inpoint, height - zoc2, true);
                this.FlagBorder(inLabel, point3inpoint, width - zoc2, false);
            }
            else
            {
                // Every other rotation, including 180, uses this layout with BlockWidth along X.
                Position point1 = new Position(symbol.CenterPoint.X - symbol.Component.BlockWidth / 2, symbol.CenterPoint.Y - symbol.Component.BlockHeight / 2);
                Position point2 = new Position(symbol.CenterPoint.X - symbol.Component.BlockWidth / 2, symbol.CenterPoint.Y + symbol.Component.BlockHeight / 2);
                Position point3 = new Position(symbol.CenterPoint.X + symbol.Component.BlockWidth / 2, symbol.CenterPoint.Y - symbol.Component.BlockHeight / 2);

                Position point1inpoint = new Position(symbol.CenterPoint.X - symbol.Component.BlockWidth / 2 + Pathfinder.ZoC, symbol.CenterPoint.Y - symbol.Component.BlockHeight / 2 + Pathfinder.ZoC);
                Position point2inpoint = new Position(symbol.CenterPoint.X - symbol.Component.BlockWidth / 2 + Pathfinder.ZoC, symbol.CenterPoint.Y + symbol.Component.BlockHeight / 2 - Pathfinder.ZoC);
                Position point3inpoint = new Position(symbol.CenterPoint.X + symbol.Component.BlockWidth / 2 - Pathfinder.ZoC, symbol.CenterPoint.Y - symbol.Component.BlockHeight / 2 + Pathfinder.ZoC);

                double width = symbol.Component.BlockWidth;
                double height = symbol.Component.BlockHeight;
                double zoc2 = Pathfinder.ZoC * 2;

                string label = symbol.Label;
                string inLabel = symbol.Label + "-in";

                this.FlagBorder(label, point1, width, true);
                this.FlagBorder(label, point1, height, false);
                this.FlagBorder(label, point2, width, true);
                this.FlagBorder(label, point3, height, false);

                this.FlagBorder(inLabel, point1inpoint, width - zoc2, true);
                this.FlagBorder(inLabel, point1inpoint, height - zoc2, false);
                this.FlagBorder(inLabel, point2inpoint, width - zoc2, true);
                this.FlagBorder(inLabel, point3inpoint, height - zoc2, false);
            }
        }

        /// <summary>
        /// Removes both the bare-label and the "-in" flags. Symbols that share a label lose each
        /// other's flags as well.
        /// </summary>
        public void Remove(Symbol symbol)
        {
            string name = symbol.Label;
            this.Remove(name);
        }

        public void Remove(List<Symbol> symbols)
        {
            foreach (Symbol symbol in symbols)
            {
                string name = symbol.Label;
                this.Remove(name);
            }
        }

        public void Clear()
        {
            this.CoorFlags.Clear();
        }

        /// <summary>
        /// Moves every flag stored under the symbol's label and its "-in" ring by (x, y).
        /// </summary>
        public void Offset(Symbol symbol, double x, double y)
        {
            string name = symbol.Label;
            this.Offset(name, x, y);
        }

        /// <summary>
        /// Walks each segment from (X1,Y1) to (X2,Y2) in ZoC steps, including both ends, and skips
        /// the wire's own start and end node positions. The loop stops only when it lands exactly
        /// on the end point, so it relies on segment ends being a whole number of steps apart. A
        /// zero-length segment records its single point.
        /// </summary>
        private void RecordWires()
        {
            this.wireCoords = new List<Position>();
            foreach (Wire wire in this.diagram.Wires)
            {
                foreach (WirePath path in wire.Paths)
                {
                    Position start = new Position(path.X1, path.Y1);
                    Position end = new Position(path.X2, path.Y2);
                    if (path.IsHorizontal)
                    {
                        double counter = 0;
                        // When end.X equals start.X the step is −1, but the first point already
                        // equals end, so the loop stops at once.
                        int step = ((end.X - start.X) > 0) ? 1 : -1;
                        while (true)
                        {
                            Position pos = new Position(start.X + counter, start.Y);
                            if (!(pos.X == wire.Start.Position.X && pos.Y == wire.Start.Position.Y))
                            {
                                if (!(pos.X == wire.End.Position.X && pos.Y == wire.End.Position.Y))
                                {
                                    this.wireCoords.Add(pos);
                                }
                            }
                            if (pos.X == end.X && pos.Y == end.Y)
                                break;
                            else
                                counter += step * ZoC;
                        }
                    }
                    else
                    {
                        double counter = 0;
                        int step = ((end.Y - start.Y) > 0) ? 1 : -1;
                        while (true)
                        {
                            Position pos = new Position(start.X, start.Y + counter);
                            if (!(pos.X == wire.Start.Position.X && pos.Y == wire.Start.Position.Y))
                            {
                                if (!(pos.X == wire.End.Position.X && pos.Y == wire.End.Position.Y))
                                {
                                    this.wireCoords.Add(pos);
                                }
                            }
                            if (pos.X == end.X && pos.Y == end.Y)
                                break;
                            else
                                counter += step * ZoC;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// RecordWires runs first because the search checks wire crossings against wireCoords. A*
        /// is tried only when both nodes have labels. If start equals end, Astar returns just
        /// [start], FormPaths gives no segments, and ShortestPath returns one zero-length segment.
        /// </summary>
        public WirePath[] Route(WireDirection direction, SymbolNode start, SymbolNode end)
        {
            this.RecordWires();
            List<WirePath> paths = new List<WirePath>();
            if (start.Label != null && end.Label != null)
                paths = FormPaths(this.Astar(start, end));
            if (paths.Count == 0)
                paths = ShortestPath(direction, start.Position, end.Position);
            return paths.ToArray();
        }

        /// <summary>
        /// Repeats SideStep against whichever overlap FindOverlap reports until none is left, then
        /// returns the same, now moved, instance.
        /// </summary>
        public Symbol Align(Symbol symbol)
        {
            KeyValuePair<string, Rectangle> overlap = FindOverlap(symbol);
            while (overlap.Key != null)
            {
                symbol = SideStep(symbol, overlap);
                overlap = FindOverlap(symbol);
            }
            return symbol;
        }
        #endregion

    }
}

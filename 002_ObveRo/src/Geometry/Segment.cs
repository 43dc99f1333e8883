/*
 * Holds a segment between two integer points and derives its offsets and length from them.
 */
using System;
using System.Drawing;

namespace ObveRo.Geometry
{
    public class Segment
    {
        public Point p1;
        public Point p2;

        public Segment(Point p1, Point p2)
        {
            this.p1 = p1;
            this.p2 = p2;
        }

        public Segment(int x1, int y1, int x2, int y2) {
            p1 = new Point(x1, y1);
            p2 = new Point(x2, y2);
        }

        /// <summary>
        /// Offsets are p1 minus p2. For (0,0) to (3,4), DX is -3, DY is -4, and Length is 5.
        /// </summary>
        public int DX { get { return p1.X - p2.X; } }
        public int DY { get { return p1.Y - p2.Y; } }
        public double Length {
            get {
                int dx = p1.X - p2.X;
                int dy = p1.Y - p2.Y;
                return Math.Sqrt(dx * dx + dy * dy);
            }
        }
    }
}

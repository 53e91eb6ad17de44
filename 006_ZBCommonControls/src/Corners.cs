/*
 * Holds four corner radii that DrawingHelper reads when building a rounded outline; the values are
 * stored as given, with no checks.
 */
namespace ZBCommonControls
{
    /// <summary>
    /// Corner radii, in pixels, of a rounded rectangle; 0 or less gives a square corner.
    /// </summary>
    public class Corners
    {
        private int _topLeft;
        private int _topRight;
        private int _bottomLeft;
        private int _bottomRight;

        /// <summary>
        /// Arguments go top pair then bottom pair, left before right, so new Corners(4, 4, 0, 0)
        /// rounds only the top corners.
        /// </summary>
        public Corners(int topLeft, int topRight, int bottomLeft, int bottomRight)
        {
            _topLeft = topLeft;
            _topRight = topRight;
            _bottomLeft = bottomLeft;
            _bottomRight = bottomRight;
        }

        public int TopLeft
        {
            get { return _topLeft; }
            set { _topLeft = value; }
        }

        public int TopRight
        {
            get { return _topRight; }
            set { _topRight = value; }
        }

        public int BottomLeft
        {
            get { return _bottomLeft; }
            set { _bottomLeft = value; }
        }

        public int BottomRight
        {
            get { return _bottomRight; }
            set { _bottomRight = value; }
        }
    }
}

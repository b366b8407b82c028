namespace UtilsStd
{
    /// <summary>
    /// The column (X) and row (Y) of a cell of a map or function.
    /// </summary>
    public class Index
    {
        public Index(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; }
        public int Y { get; }
    }
}

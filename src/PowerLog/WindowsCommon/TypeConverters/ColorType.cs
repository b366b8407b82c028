namespace WindowsCommon.TypeConverters
{
    /// <summary>
    /// A colour by its red, green, blue and alpha channels (0-255), without WPF; ColorToColorTypeConverter maps it to a Color.
    /// </summary>
    public struct ColorType
    {
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
        public int A { get; set; }

        public ColorType(int r, int g, int b, int a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
    }
}

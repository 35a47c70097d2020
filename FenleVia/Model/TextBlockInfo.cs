namespace FenleVia.Model
{
    /// <summary>
    /// One block of recognised text and the top-left corner of its box, in pixels.
    /// </summary>
    public class TextBlockInfo
    {
        public string Text { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }
}

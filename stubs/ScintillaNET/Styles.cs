// Stand-in for ScintillaNET, the native Scintilla editor component, which no registry serves for
// Mono: the style, margin and marker values are kept, and nothing draws them (no lexer, no
// renderer).
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ScintillaNET
{
    public enum Lexer { Lua }
    public enum MarginType { Symbol, Number }
    public enum MarkerSymbol { Background }
    public enum VirtualSpace { None, RectangularSelection }

    public class Style
    {
        public const int Default = 32;
        public const int LineNumber = 33;

        public static class Lua
        {
            public const int Default = 0;
            public const int Comment = 1;
            public const int CommentLine = 2;
            public const int CommentDoc = 3;
            public const int Number = 4;
            public const int String = 6;
            public const int LiteralString = 8;
            public const int Preprocessor = 9;
            public const int Operator = 10;
        }

        public string Font = SystemFonts.DefaultFont.Name;
        public int Size = 8;
        public Color BackColor = Color.White;
        public Color ForeColor = Color.Black;
        public bool FillLine;
        public bool Bold;

        internal void CopyFrom(Style other)
        {
            Font = other.Font;
            Size = other.Size;
            BackColor = other.BackColor;
            ForeColor = other.ForeColor;
            FillLine = other.FillLine;
            Bold = other.Bold;
        }
    }

    public class StyleCollection
    {
        internal readonly Dictionary<int, Style> styles = new Dictionary<int, Style>();

        public Style this[int index] => styles.TryGetValue(index, out var style) ? style : styles[index] = new Style();
    }

    public class Margin
    {
        public int Width;
        public MarginType Type;
        public Color BackColor;
    }

    public class MarginCollection : IEnumerable<Margin>
    {
        private readonly Margin[] margins = Enumerable.Range(0, 5).Select(i => new Margin()).ToArray();

        public Margin this[int index] => margins[index];

        public IEnumerator<Margin> GetEnumerator() => ((IEnumerable<Margin>)margins).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Marker
    {
        public MarkerSymbol Symbol;
        internal Color ForeColor;
        internal Color BackColor;

        public void SetForeColor(Color color) => ForeColor = color;

        public void SetBackColor(Color color) => BackColor = color;
    }

    public class MarkerCollection
    {
        private readonly Dictionary<int, Marker> markers = new Dictionary<int, Marker>();

        public Marker this[int index] => markers.TryGetValue(index, out var marker) ? marker : markers[index] = new Marker();
    }
}

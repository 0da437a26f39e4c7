// Stand-in for ScintillaNET's editor control (see Styles.cs): a multiline TextBox that edits for
// real, with Scintilla's text API computed over its text, its typing events, and an autocomplete
// list that is kept but not drawn. Enter inserts CRLF, as Scintilla does on Windows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ScintillaNET
{
    public class CharAddedEventArgs : EventArgs
    {
        public int Char { get; }

        public CharAddedEventArgs(int ch) => Char = ch;
    }

    public class UpdateUIEventArgs : EventArgs { }

    public class AutoCSelectionEventArgs : EventArgs { }

    public class Line
    {
        private readonly Scintilla owner;
        private readonly int index;

        internal Line(Scintilla owner, int index, int position, string text)
        {
            this.owner = owner;
            this.index = index;
            Position = position;
            Text = text;
        }

        public int Position { get; }

        /// <summary>The line's text with its line end.</summary>
        public string Text { get; }

        /// <summary>
        /// Returns nothing here and only records the line and marker pair, unlike ScintillaNET,
        /// which returns a handle for the added marker.
        /// </summary>
        public void MarkerAdd(int marker) => owner.lineMarkers.Add((index, marker));

        public void MarkerDelete(int marker) => owner.lineMarkers.Remove((index, marker));
    }

    public class LineCollection : IEnumerable<Line>
    {
        private readonly Scintilla owner;
        private readonly List<int> starts;

        internal LineCollection(Scintilla owner)
        {
            this.owner = owner;
            starts = owner.LineStarts();
        }

        public int Count => starts.Count;

        public Line this[int index]
        {
            get
            {
                int end = index + 1 < starts.Count ? starts[index + 1] : owner.Text.Length;
                return new Line(owner, index, starts[index], owner.Text.Substring(starts[index], end - starts[index]));
            }
        }

        public IEnumerator<Line> GetEnumerator() => Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Scintilla : TextBox
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_CHAR = 0x0102;

        /// <summary>
        /// Markers are kept by line index and stay there when lines are inserted or removed above
        /// them, unlike Scintilla, where a marker moves with its line.
        /// </summary>
        internal readonly HashSet<(int line, int marker)> lineMarkers = new HashSet<(int, int)>();
        private string[] autoCList;
        private int autoCStart;
        private Color? selectionBackColor;

        public event EventHandler<CharAddedEventArgs> CharAdded;
        public event EventHandler<UpdateUIEventArgs> UpdateUI;
        public event EventHandler<EventArgs> AutoCCancelled;
        public event EventHandler<AutoCSelectionEventArgs> AutoCCompleted;

        public Scintilla()
        {
            Multiline = true;
            AcceptsReturn = true;
            AcceptsTab = true;
            ScrollBars = ScrollBars.Both;
            WordWrap = false;
        }

        public StyleCollection Styles { get; } = new StyleCollection();
        public MarginCollection Margins { get; } = new MarginCollection();
        public MarkerCollection Markers { get; } = new MarkerCollection();
        public Lexer Lexer { get; set; }
        public int TabWidth { get; set; }
        public bool MultipleSelection { get; set; }
        public bool MouseSelectionRectangularSwitch { get; set; }
        public bool AdditionalSelectionTyping { get; set; }
        public VirtualSpace VirtualSpaceOptions { get; set; }
        public Color CaretForeColor { get; set; }
        public Color CaretLineBackColor { get; set; }
        public bool AutoCDropRestOfWord { get; set; }
        public bool AutoCIgnoreCase { get; set; }
        public string WordChars { get; set; } = "_0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        public bool AutoCActive => autoCList != null;

        public void SetSelectionBackColor(bool use, Color color) => selectionBackColor = use ? color : (Color?)null;

        public void StyleResetDefault() => Styles.styles[Style.Default] = new Style();

        /// <summary>Copies the default style to every style and to the control itself.</summary>
        public void StyleClearAll()
        {
            var style = Styles[Style.Default];
            foreach (var other in Styles.styles.Values)
                other.CopyFrom(style);
            Font = new Font(style.Font, style.Size, style.Bold ? FontStyle.Bold : FontStyle.Regular);
            BackColor = style.BackColor;
            ForeColor = style.ForeColor;
        }

        /// <summary>
        /// Empty in this stub, unlike ScintillaNET, where the edits between BeginUndoAction and
        /// EndUndoAction are undone as one step; here nothing groups them.
        /// </summary>
        public void BeginUndoAction() { }

        public void EndUndoAction() { }

        /// <summary>
        /// A new LineCollection is built on each get, and it keeps the line starts it found then.
        /// After an edit, an older one still uses those starts but reads the new text, unlike
        /// ScintillaNET's collection, which always follows the current text.
        /// </summary>
        public new LineCollection Lines => new LineCollection(this);

        public int CurrentPosition
        {
            get => SelectionStart;
            set
            {
                Select(value, 0);
                OnUpdateUI();
            }
        }

        public int CurrentLine => LineFromPosition(CurrentPosition);

        public int SelectionEnd
        {
            get => SelectionStart + SelectionLength;
            set => SelectionLength = Math.Max(0, value - SelectionStart);
        }

        internal List<int> LineStarts()
        {
            var starts = new List<int> { 0 };
            string text = Text;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    i++;
                if (text[i] == '\r' || text[i] == '\n')
                    starts.Add(i + 1);
            }
            return starts;
        }

        public int LineFromPosition(int position) => LineStarts().FindLastIndex(start => start <= position);

        private bool IsWordChar(int position) => position >= 0 && position < TextLength && WordChars.IndexOf(Text[position]) >= 0;

        /// <summary>
        /// The onlyWordCharacters argument is ignored, so only a run of word characters is skipped
        /// back over, as Scintilla does when it is true. When it is false, Scintilla instead skips
        /// the run of whatever character class comes before the position.
        /// </summary>
        public int WordStartPosition(int position, bool onlyWordCharacters)
        {
            while (IsWordChar(position - 1))
                position--;
            return position;
        }

        public string GetWordFromPosition(int position)
        {
            int start = WordStartPosition(position, true), end = position;
            while (IsWordChar(end))
                end++;
            return Text.Substring(start, end - start);
        }

        /// <summary>A caret after the position moves with the text; one at the position stays.</summary>
        public void InsertText(int position, string text)
        {
            int caret = CurrentPosition;
            Text = Text.Insert(position, text);
            CurrentPosition = caret > position ? caret + text.Length : caret;
        }

        public void DeleteRange(int position, int length)
        {
            int caret = CurrentPosition;
            Text = Text.Remove(position, length);
            CurrentPosition = caret <= position ? caret : Math.Max(position, caret - length);
        }

        public void ScrollCaret() => ScrollToCaret();

        /// <summary>Opens the list of space-separated words for the lenEntered characters before the caret.</summary>
        public void AutoCShow(int lenEntered, string list)
        {
            autoCList = list.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            autoCStart = CurrentPosition - lenEntered;
        }

        private void AutoCCancel()
        {
            autoCList = null;
            AutoCCancelled?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Puts the first entry that starts with the typed word in its place; false when none does.</summary>
        private bool AutoCComplete()
        {
            int caret = CurrentPosition;
            string typed = autoCStart <= caret ? Text.Substring(autoCStart, caret - autoCStart) : null;
            var comparison = AutoCIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            string entry = typed == null ? null : autoCList.FirstOrDefault(word => word.StartsWith(typed, comparison));
            if (entry == null)
                return false;
            autoCList = null;
            Text = Text.Remove(autoCStart, typed.Length).Insert(autoCStart, entry);
            CurrentPosition = autoCStart + entry.Length;
            AutoCCompleted?.Invoke(this, new AutoCSelectionEventArgs());
            return true;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_KEYDOWN)
            {
                var key = (Keys)m.WParam.ToInt32();
                if (AutoCActive && key == Keys.Escape)
                {
                    AutoCCancel();
                    return;
                }
                if (AutoCActive && (key == Keys.Enter || key == Keys.Tab))
                {
                    if (AutoCComplete())
                        return;
                    AutoCCancel();
                }
                if (key == Keys.Enter)
                {
                    SelectedText = "\r\n";
                    CharAdded?.Invoke(this, new CharAddedEventArgs('\r'));
                    return;
                }
            }
            if (m.Msg == WM_CHAR && m.WParam.ToInt32() == '\r')
                return; // Enter was handled at its key-down
            base.WndProc(ref m);
            if (m.Msg == WM_CHAR && m.WParam.ToInt32() >= ' ' && m.WParam.ToInt32() != 127)
                CharAdded?.Invoke(this, new CharAddedEventArgs(m.WParam.ToInt32()));
        }

        private void OnUpdateUI() => UpdateUI?.Invoke(this, new UpdateUIEventArgs());

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            OnUpdateUI();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            OnUpdateUI();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            OnUpdateUI();
        }
    }
}

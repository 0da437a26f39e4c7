/*
 * A Scintilla editor control for Lua scripts, with a dark color scheme, automatic indentation,
 * keyword autocomplete and a copy/paste/cut context menu. The constructor sets up styles, margins,
 * the current-line marker and the Lua lexer, then hooks CharAdded, UpdateUI and the autocomplete
 * end events. Autocomplete words are kept as space-separated internal and external strings.
 * Setting either one rebuilds the merged, sorted list that CharAdded passes to AutoCShow. Edits
 * that reindent or insert text rewrite the lines through the Lines or LinesNew setters inside an
 * undo action, so each one undoes in a single step, and then place the caret at a computed
 * position.
 */
using ScintillaNET;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Lua.UI
{
    /// <summary>
    /// Passed to the ContextCut and ContextPaste handlers. A handler sets Cancel to true to stop
    /// the menu action.
    /// </summary>
    public class LuaBoxCancelArg
    {
        public bool Cancel = false;
    }

    public class ScriptSyntaxTextbox : ScintillaNET.Scintilla
    {
        /// <summary>
        /// Scintilla's word characters as they were when construction began, before "." is
        /// appended. The autocomplete end handlers restore this value.
        /// </summary>
        string wordChars = "";
        /// <summary>
        /// Items for the context menu built by AddCtx. Each call to AddCtx appends three more.
        /// </summary>
        List<MenuItem> mis = new List<MenuItem>();
        /// <summary>
        /// One background color shared by the default style, the line-number margin and the Lua
        /// default style, so they all match.
        /// </summary>
        public static readonly Color bcol = Color.FromArgb(255, 30, 30, 30);
        static readonly Color lineHighlightCol = Color.FromArgb(44, 44, 44);
        public static readonly Color keycolor = Color.FromArgb(255, 86, 156, 214);
        public static readonly Color paramColor = Color.FromArgb(255, 146, 202, 244);
        public static readonly Color bracketColor = Color.LightGray;
        public static readonly Color flagColor = Color.FromArgb(255, 78, 201, 176);


        private string _externalAutoCompleteString = "";
        private string _internalAutoCompleteString = "";
        private string _internalAutoCompleteShowString = "";
        private string _externalAutoCompleteShowString = "";
        /// <summary>
        /// Setting this trims the value and rebuilds the merged autocomplete list. A null value
        /// becomes null after Trim, and string.Join treats it as empty during the merge.
        /// </summary>
        public string ExternalAutocompleteString
        {
            get => _externalAutoCompleteString;
            set
            {
                _externalAutoCompleteString = value?.Trim();
                MergeAndSortAutocomplete();
            }
        }

        internal string InternalAutocompleteString
        {
            get => _internalAutoCompleteString;
            set
            {
                _internalAutoCompleteString = value?.Trim();
                MergeAndSortAutocomplete();
            }
        }

        /// <summary>
        /// Called before a cut or paste from the context menu. It can veto the action through
        /// LuaBoxCancelArg.Cancel.
        /// </summary>
        public Action<LuaBoxCancelArg> ContextCut;
        public Action<LuaBoxCancelArg> ContextPaste;


        public string File { get; set; } = "";

        /// <summary>
        /// The space-separated, sorted union of internal and external words that is handed to
        /// AutoCShow. Scintilla splits an autocomplete list on spaces by default.
        /// </summary>
        string BakedAutocompleteString = "";
        HashSet<string> BakedAutocompleteShowStrings = new HashSet<string>();

        internal string InternalStartAutocompleteShowStr
        {
            get => _internalAutoCompleteShowString;
            set
            {
                _internalAutoCompleteShowString = value?.Trim();
                UpdateBakedAutocompleteShowStrings();
            }
        }

        public string ExternalStartAutocompleteShowStr
        {
            get => _externalAutoCompleteShowString;
            set
            {
                _externalAutoCompleteShowString = value?.Trim();
                UpdateBakedAutocompleteShowStrings();
            }
        }

        /// <summary>
        /// Rebuilds the set from both show strings. Words are split on spaces, and a word present
        /// in both strings is stored once.
        /// </summary>
        private void UpdateBakedAutocompleteShowStrings()
        {
            BakedAutocompleteShowStrings.Clear();
            string[] split1 = _internalAutoCompleteShowString.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            string[] split2 = _externalAutoCompleteShowString.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string i in split1)
            {
                BakedAutocompleteShowStrings.Add(i);
            }
            foreach (string j in split2)
            {
                BakedAutocompleteShowStrings.Add(j);
            }
        }

        /// <summary>
        /// Joins both word strings, splits on spaces, sorts and rejoins. For example, internal
        /// "local function" and external "print abs" become "abs function local print".
        /// </summary>
        private void MergeAndSortAutocomplete()
        {
            List<string> stringList = string.Join(" ", _internalAutoCompleteString, _externalAutoCompleteString).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            stringList.Sort();
            BakedAutocompleteString = string.Join(" ", stringList);
        }

        public string GetText()
        {
            return Text;
        }

        //this is to get unwrapped text lines, it actually returns textlines now
        public string[] Lines
        {
            get => this.LinesBase.Select(x => x.Text).ToArray();
            set => Text = string.Join("", value);
        }

        /// <summary>
        /// Unlike Lines, the setter inserts "\r\n" between elements. Callers strip existing endings
        /// first, as InsertInto does, or the breaks are doubled.
        /// </summary>
        public string[] LinesNew
        {
            get => this.LinesBase.Select(x => x.Text).ToArray();
            set => Text = string.Join("\r\n", value);
        }

        /// <summary>
        /// Gives access to Scintilla's own LineCollection, which the Lines property above hides.
        /// </summary>
        public LineCollection LinesBase
        {
            get => base.Lines;
        }

        /// <summary>
        /// Calls the main constructor with null keywords.
        /// </summary>
        public ScriptSyntaxTextbox() : this(null) { }
        public Color GetBcol()
        {
            return this.Styles[Style.Default].BackColor;
        }
        public void SetBackCol(Color col)
        {
            Styles[Style.Default].BackColor = col;
        }


        /// <summary>
        /// One indentation level. Tabs in inserted text are replaced by this string.
        /// </summary>
        const string TAB_STRING = "  ";

        ScintillaNET.Marker bgmarker;
        /// <summary>
        /// The same index, 4, serves as the margin that shows line numbers and as the marker that
        /// shades the current line.
        /// </summary>
        const int BG_MARKER = 4;

        public ScriptSyntaxTextbox(string[] keywords)
        {
            wordChars = WordChars;

            TabWidth = 2;
            // StyleClearAll copies the default style to every style. The default must be set
            // before it, and the per-element colors below must come after it, or they would be
            // overwritten.
            this.StyleResetDefault();
            this.Styles[Style.Default].Font = "Consolas";
            this.Styles[Style.Default].Size = 8;
            this.Styles[Style.Default].BackColor = bcol;
            this.Styles[Style.Default].ForeColor = Color.White;
            this.Styles[Style.Default].FillLine = true;
            this.StyleClearAll();
            BorderStyle = BorderStyle.None;

            SetSelectionBackColor(true, Color.FromArgb(255, 28, 86, 143));

            // Hides every margin first, then turns margin BG_MARKER back on as a 20-pixel
            // line-number margin.
            foreach (var margin in Margins)
            {
                margin.Width = 0;
            }
            this.Styles[Style.LineNumber].ForeColor = Color.LightGray;
            this.Styles[Style.LineNumber].BackColor = bcol;


            Margins[BG_MARKER].Type = MarginType.Number;
            Margins[BG_MARKER].Width = 20;
            Margins[BG_MARKER].BackColor = bcol;

            //enable multi select
            MultipleSelection = true;
            MouseSelectionRectangularSwitch = true;
            AdditionalSelectionTyping = true;
            VirtualSpaceOptions = VirtualSpace.RectangularSelection;

            CaretForeColor = Color.White;
            CaretLineBackColor = Color.Blue;
            this.Styles[Style.Lua.Default].ForeColor = Color.White;
            this.Styles[Style.Lua.Default].BackColor = bcol;
            this.Styles[Style.Lua.Default].FillLine = false;
            this.Styles[Style.Lua.Default].Bold = false;

            AddCtx();

            this.KeyPress += ScriptSyntaxTextbox_KeyPress;


            bgmarker = Markers[BG_MARKER];
            bgmarker.Symbol = MarkerSymbol.Background;
            bgmarker.SetForeColor(lineHighlightCol);
            bgmarker.SetBackColor(lineHighlightCol);

            this.UpdateUI += ScriptSyntaxTextbox_UpdateUI;

            Lexer = Lexer.Lua;

            this.Styles[Style.Lua.Number].ForeColor = Color.FromArgb(212, 191, 87);
            this.Styles[Style.Lua.LiteralString].ForeColor = Color.FromArgb(214, 129, 86);
            this.Styles[Style.Lua.String].ForeColor = Color.FromArgb(214, 129, 86);
            this.Styles[Style.Lua.Comment].ForeColor = Color.FromArgb(51, 143, 43);
            this.Styles[Style.Lua.CommentLine].ForeColor = Color.FromArgb(51, 143, 43);
            this.Styles[Style.Lua.CommentDoc].ForeColor = Color.FromArgb(51, 143, 43);
            this.Styles[Style.Lua.Preprocessor].ForeColor = Color.FromArgb(191, 26, 196);
            this.Styles[Style.Lua.Operator].ForeColor = Color.LightGray;
            // Adding "." makes a dotted name such as "coroutine.yield" count as a single word for
            // Scintilla's word lookups.
            this.WordChars = this.WordChars + ".";


            this.InternalAutocompleteString = "coroutine.yield local function";
            this.InternalStartAutocompleteShowStr = "cor co new.";
            // With AutoCDropRestOfWord off, accepting a completion does not delete the word
            // characters to the right of the caret.
            this.AutoCDropRestOfWord = false;
            AutoCIgnoreCase = true;
            AutoCCancelled += ScriptSyntaxTextbox_AutoCCancelled;
            AutoCCompleted += ScriptSyntaxTextbox_AutoCCompleted;


            CharAdded += scintilla_CharAdded;
        }

        private void ScriptSyntaxTextbox_AutoCCompleted(object sender, AutoCSelectionEventArgs e)
        {
            WordChars = wordChars;
        }

        private void ScriptSyntaxTextbox_AutoCCancelled(object sender, System.EventArgs e)
        {
            WordChars = wordChars;
        }

        /// <summary>
        /// A backspace is ignored. Enter gives the new line the previous line's leading spaces,
        /// plus one level when that line opens a scope. For example, after "  if x then" the new
        /// line starts with four spaces. Other characters may open autocomplete and may reindent
        /// end, else or elseif.
        /// </summary>
        void scintilla_CharAdded(object sender, CharAddedEventArgs e)
        {
            if (e.Char == '\b')
                return;
            if (e.Char == '\r')
            {
                // On the first line there is no previous line to copy indentation from.
                if (CurrentLine == 0) { return; }

                BeginUndoAction();
                string lastLine = LinesBase[CurrentLine - 1].Text;
                string indent = LeadingSpaces(lastLine);

                if (LineIsNewScope(lastLine))
                {
                    indent += TAB_STRING;
                }

                // The indent is inserted at the start of the new line, and the caret is moved past
                // it by its length.
                InsertText(LinesBase[CurrentLine].Position, indent);
                CurrentPosition += indent.Length;
                SelectionStart = CurrentPosition;
                SelectionEnd = CurrentPosition;

                EndUndoAction();
                return;
            }

            int currentPos = CurrentPosition;
            int wordStartPos = WordStartPosition(currentPos, true);
            // The number of word characters already typed before the caret. For example, "pri"
            // typed just before the caret gives 3, and AutoCShow uses those characters to filter
            // the list.
            int lenEntered = currentPos - wordStartPos;

            if (lenEntered > 0)
            {
                if (!AutoCActive)
                {
                    //because autocomplete on dots breaks all my clever autocomplete linecompletion we'll just do it a little different
                    WordChars = wordChars + ".";
                    AutoCShow(lenEntered, BakedAutocompleteString);
                }

                //check if entected word is end, else, look for else if, etc
                int currentline = GetLineFromCharIndex(currentPos);

                // The reindent needs a previous line to align against, so it skips the first line.
                if (currentline > 0)
                {
                    string typedWord = this.GetWordFromPosition(currentPos);
                    if (typedWord == "end" || typedWord == "else" || typedWord == "elseif")
                    {
                        BeginUndoAction();
                        string linestring = LeadingSpaces(Lines[currentline - 1]); //this is the string we are going to set to
                        // The caret keeps its place in the word: it moves by the change from the
                        // line's own indentation to the previous line's, less the level removed below.
                        string typedLine = Lines[currentline];
                        int displacement = currentPos - (typedLine.Length - typedLine.TrimStart().Length) + linestring.Length;

                        // After a block opener the new word stays level with it. Otherwise one
                        // level is removed. Example: under "    x = 1", typing "end" gives "  end",
                        // and a caret after "end" stays after it.
                        if (!LineIsNewScope(currentline - 1))
                        {
                            if (linestring.Length >= TAB_STRING.Length)
                            {
                                linestring = new string(' ', linestring.Length - TAB_STRING.Length);
                                displacement -= TAB_STRING.Length;
                            }
                        }

                        // The whole text is rewritten through the Lines setter. The line still
                        // ends in its own line break after TrimStart, so joining the lines keeps
                        // the layout.
                        var lines = Lines;
                        lines[currentline] = linestring + lines[currentline].TrimStart();
                        this.Lines = lines;

                        CurrentPosition = displacement;
                        SelectionStart = displacement;
                        SelectionEnd = displacement;
                        EndUndoAction();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the marker from every line, then adds it to the caret's line, so only that line
        /// is shaded. The loop runs over all lines on every UI update.
        /// </summary>
        private void ScriptSyntaxTextbox_UpdateUI(object sender, UpdateUIEventArgs e)
        {
            LineCollection linescoll = LinesBase;
            for (int i = 0; i < linescoll.Count; i++)
            {
                linescoll[i].MarkerDelete(BG_MARKER);
            }

            linescoll[CurrentLine].MarkerAdd(BG_MARKER);
        }

        /// <summary>
        /// Counts only leading spaces and stops at the first tab or other character. For example, "
        /// \tx" gives two spaces.
        /// </summary>
        private static string LeadingSpaces(string s)
        {
            int nSpaces = 0;
            while (nSpaces < s.Length && s[nSpaces] == ' ')
                nSpaces++;

            return new string(' ', nSpaces);
        }

        private bool LineIsNewScope(int lineNumber)
        {
            return LineIsNewScope(Lines[lineNumber]);
        }

        /// <summary>
        /// A line opens a scope when it ends in " do" or " then", is exactly "else" or "elseif"
        /// after trimming, or starts with "function " or "function(". "for i=1,3 do" qualifies.
        /// "local function f()" does not, because its trimmed start is "local". TrimEnd also
        /// removes the line ending that Scintilla line text includes.
        /// </summary>
        private bool LineIsNewScope(string line)
        {
            string rtrimmed = InterpTab(line.TrimEnd());
            string ltrimmed = InterpTab(line.TrimStart());
            string trimmed = InterpTab(line.Trim());

            return rtrimmed.EndsWith(" do")
            || rtrimmed.EndsWith(" then")
            || trimmed == "else"
            || trimmed == "elseif"
            || ltrimmed.StartsWith("function ")
            || ltrimmed.StartsWith("function(");
        }

        private void ScriptSyntaxTextbox_KeyPress(object sender, KeyPressEventArgs e)
        {

        }

        /// <summary>
        /// Three cases. An empty current line is replaced by dat. A whitespace-only line keeps its
        /// indentation and has dat appended. Otherwise dat goes on a new line below, with the
        /// current line's indentation. In every case the caret ends after the inserted text.
        /// </summary>
        public void InsertInto(string dat)
        {
            // Tabs in the inserted text become TAB_STRING before lengths are measured, so the
            // caret arithmetic counts spaces.
            dat = InterpTab(dat);
            List<string> list = LinesNew.ToList();

            for (int i = 0; i < list.Count; i++)
            {
                // Line endings are stripped because the LinesNew setter adds "\r\n" between
                // elements.
                list[i] = list[i].Trim('\r', '\n');
            }

            int ln = CurrentLine;
            int len = dat.Length;
            int pos = CurrentPosition;

            if (string.IsNullOrEmpty(list[ln]))
            {
                list[ln] = dat;
                LinesNew = list.ToArray();
                // The line was empty, so the caret sat at its start, and moving it by dat's length
                // puts it after the inserted text.
                CurrentPosition = pos + len;
                SelectionStart = CurrentPosition;
                SelectionEnd = CurrentPosition;
            }
            else if (string.IsNullOrWhiteSpace(list[ln]))
            {
                list[ln] += dat;
                LinesNew = list.ToArray();
                // The caret is placed from the rewritten line's start plus its new length, which
                // is the end of the appended text.
                CurrentPosition = LinesBase[ln].Position + list[ln].Length;
                SelectionStart = CurrentPosition;
                SelectionEnd = CurrentPosition;
            }
            else
            {
                var ls = LeadingSpaces(list[ln]);
                list.Insert(ln + 1, ls + dat);
                LinesNew = list.ToArray();
                // The caret goes to the end of the inserted line, located after the rewrite
                // through LinesBase.
                CurrentPosition = LinesBase[ln + 1].Position + list[ln + 1].Length;
                SelectionStart = CurrentPosition;
                SelectionEnd = CurrentPosition;
            }

            ScrollCaret();

        }

        private string InterpTab(string dat)
        {
            return dat.Replace("\t", TAB_STRING);
        }

        /// <summary>
        /// Indents every template line after the first with the current line's leading spaces.
        /// InsertInto then adds that indentation to the first line as well, and the whole insert
        /// undoes in one step. For example, on "    foo", "if x then\r\n\tend" becomes "    if x
        /// then" followed by "      end". Only "\r\n" separates template lines.
        /// </summary>
        public void InsertTemplateInto(string dat)
        {
            BeginUndoAction();
            dat = InterpTab(dat);
            List<string> list = LinesNew.ToList();

            for (int i = 0; i < list.Count; i++)
            {
                list[i] = list[i].Trim('\r', '\n');
            }

            int ln = CurrentLine;

            string k = LeadingSpaces(list[ln]);

            var spl = dat.Split(new string[] { "\r\n" }, StringSplitOptions.None);

            for (int i = 1; i < spl.Length; i++)
            {
                spl[i] = k + spl[i];
            }

            dat = String.Join("\r\n", spl);

            InsertInto(dat);

            EndUndoAction();
        }

        //Context methods
        void Copy(object o, EventArgs e)
        {
            // Does nothing without a selection, so the clipboard keeps its contents.
            if (!string.IsNullOrEmpty(SelectedText))
                Clipboard.SetText(SelectedText);
        }

        /// <summary>
        /// Asks ContextCut first, which can cancel. The text is copied to the clipboard, the
        /// selection is deleted inside one undo action, and the caret ends where the selection
        /// began.
        /// </summary>
        void Cut(object o, EventArgs e)
        {
            if (string.IsNullOrEmpty(SelectedText) == false)
            {
                LuaBoxCancelArg arg = new LuaBoxCancelArg();
                this.ContextCut?.Invoke(arg);
                if (arg.Cancel)
                    return;

                Clipboard.SetText(SelectedText);
                int pos = SelectionStart;
                BeginUndoAction();
                DeleteRange(SelectionStart, SelectionEnd - SelectionStart);
                CurrentPosition = pos;
                SelectionStart = CurrentPosition;
                SelectionEnd = CurrentPosition;
                EndUndoAction();
            }
        }

        void Paste(object o, EventArgs e)
        {
            LuaBoxCancelArg arg = new LuaBoxCancelArg();
            this.ContextPaste?.Invoke(arg);
            if (arg.Cancel)
                return;

            // Non-text clipboard content pastes as an empty string, so any selection is still
            // deleted.
            var txt = Clipboard.ContainsText() ? Clipboard.GetText() : "";
            // The caret target is computed before the insert moves positions. A selection is
            // replaced by the pasted text.
            var ins = SelectionStart + txt.Length;
            BeginUndoAction();
            DeleteRange(SelectionStart, SelectionEnd - SelectionStart);
            InsertText(CurrentPosition, txt);
            CurrentPosition = ins;
            SelectionStart = CurrentPosition;
            SelectionEnd = CurrentPosition;
            EndUndoAction();
        }


        /// <summary>
        /// Builds copy, paste and cut items and installs them only when the control has no context
        /// menu yet. An existing ContextMenu is left unchanged.
        /// </summary>
        public void AddCtx()
        {
            mis.Add(new MenuItem("copy", Copy));
            mis.Add(new MenuItem("paste", Paste));
            mis.Add(new MenuItem("cut", Cut));

            if (ContextMenu == null)
            {
                ContextMenu menu = this.ContextMenu ?? new ContextMenu();
                for (int i = 0; i < mis.Count; i++)
                {
                    menu.MenuItems.Add(mis[i]);
                }
                ContextMenu = menu;
            }
        }

        /// <summary>
        /// Converts a character position into a zero-based line index through Scintilla's
        /// LineFromPosition.
        /// </summary>
        public int GetLineFromCharIndex(int index)
        {

            return LineFromPosition(index);
        }
    }

}

/*
 * Drives the documentation window and the script editor as a user would. The editor is driven
 * through raw window messages and its context menu. The tests cover indentation, autocomplete, the
 * insert helpers and cancellable cut and paste. The documentation test needs Plugin.Start first so
 * that the bindings are loaded.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lua.UI;
using Xunit;

namespace Lua.Tests
{
    public class WindowTests
    {
        /// <summary>Types into the editor as a keyboard does: '\n' is Enter, '\t' Tab, '\x1b' Escape.</summary>
        private class Editor : ScriptSyntaxTextbox
        {
            /// <summary>
            /// Sends WM_KEYDOWN (0x0100) followed by WM_CHAR (0x0102) for each character. Newlines
            /// become '\r' because Enter's character is a carriage return. Ordinary characters get
            /// Keys.None in the key-down message.
            /// </summary>
            public void Type(string keys)
            {
                foreach (char key in keys.Replace('\n', '\r'))
                {
                    var keyDown = Message.Create(Handle, 0x0100, (IntPtr)(key == '\r' ? Keys.Enter : key == '\t' ? Keys.Tab : key == '\x1b' ? Keys.Escape : Keys.None), IntPtr.Zero);
                    var character = Message.Create(Handle, 0x0102, (IntPtr)key, IntPtr.Zero);
                    WndProc(ref keyDown);
                    WndProc(ref character);
                }
            }

            /// <summary>
            /// Both hooks set Cancel to the given value, so a single call controls whether the cut
            /// or paste goes ahead. Single throws if the menu has no item with that text, or more
            /// than one.
            /// </summary>
            public void Menu(string item, bool cancel = false)
            {
                ContextCut = ContextPaste = arg => arg.Cancel = cancel;
                ContextMenu.MenuItems.Cast<MenuItem>().Single(m => m.Text == item).PerformClick();
            }
        }

        [Fact]
        public void DocumentationWindowShowsTheBindings()
        {
            Plugin.Start();
            var form = new LuaDocumentationForm();
            form.AddDocumentation();
            // A separate method: LunarBind's types resolve only once Plugin.Start has run Lua.dll's loader.
            Action addEmulator = () => form.AddDocumentation("Emulator", LuaManager.EmulatorOnlyBindings);
            addEmulator();
            // The controls are looked up by name, which ties the test to those names.
            var tv = (TreeView)form.Controls["tv"];
            // Walks the tree one level per path name. Single fails the test if a name is missing
            // or appears twice at a level.
            TreeNode Node(params string[] path)
            {
                TreeNode node = null;
                foreach (var name in path)
                    node = (node?.Nodes ?? tv.Nodes).Cast<TreeNode>().Single(n => n.Text == name);
                return node;
            }
            // OnNodeMouseClick is protected, so reflection is used to raise the click that the
            // form handles.
            void Click(TreeNode node) => typeof(TreeView).GetMethod("OnNodeMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(tv, new object[] { new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, 0, 0) });

            Assert.NotNull(Node("Global", "Comparison", "(Enum) Result"));
            Assert.NotNull(Node("Global", "NetCore", "Commands", "Remote", "KillSwitchPulse"));
            Assert.NotNull(Node("Global", "StepActions", "AddCoroutineStart()"));

            // Clicking a method node fills in the call text and the signature with its
            // documentation, and enables Copy.
            Click(Node("Emulator", "Emulator", "PeekByte()"));
            Assert.Equal("Emulator.PeekByte(domainName, address)", form.Controls["tbCopyText"].Text);
            Assert.Equal("Byte Emulator.PeekByte(String domainName, Int64 address)\r\n\r\nGets the byte at a specified address\r\n\r\n"
                + "Defined in Type: Lua.Bindings.EmulatorBindings", form.Controls["tbDocumentation"].Text);
            Assert.True(form.Controls["bCopy"].Enabled);

            // A node that isn't a method clears both boxes and disables Copy.
            Click(Node("Global", "MemoryDomains"));
            Assert.Equal("", form.Controls["tbCopyText"].Text + form.Controls["tbDocumentation"].Text);
            Assert.False(form.Controls["bCopy"].Enabled);
        }

        [Fact]
        public void EditorIndentsAfterEnterAndDedentsEnd()
        {
            var editor = new Editor();
            // Each block level indents by two spaces. Typing else or end drops the line back to
            // its opener's level.
            editor.Type("function f()\nif x then\ny = 1\nelse\nz = 2\nend\nend\n");
            Assert.Equal("function f()\r\n  if x then\r\n    y = 1\r\n  else\r\n    z = 2\r\n  end\r\nend\r\n", editor.Text);
            Assert.Equal(editor.TextLength, editor.CurrentPosition);

            // The caret stays after the word that moved: end right after an opener, else grown to elseif.
            editor = new Editor { Text = "\r\nx" };
            // The caret starts at 0, so the text is typed in front of the existing "\r\nx", which
            // stays below it.
            editor.Type("if a then\nz = 1\nelseif b then\nend;");
            Assert.Equal("if a then\r\n  z = 1\r\nelseif b then\r\nend;\r\nx", editor.Text);
        }

        [Fact]
        public void EditorAutocompletes()
        {
            // These words are offered alongside the built-in ones.
            var editor = new Editor { ExternalAutocompleteString = " Emulator.PeekByte " };
            string wordChars = editor.WordChars.TrimEnd('.'); // the constructor's '.' goes when the first list closes
            // While the list is open, '.' counts as a word character, so dotted names like
            // coroutine.yield can match as a whole.
            editor.Type("cor");
            Assert.True(editor.AutoCActive);
            Assert.Equal(wordChars + ".", editor.WordChars);
            // Tab accepts the match and closes the list, and closing the list removes the '.'
            // again.
            editor.Type("\t");
            Assert.Equal("coroutine.yield", editor.Text);
            Assert.Equal(wordChars, editor.WordChars);

            // The lowercase "emulator.p" matches the external Emulator.PeekByte. Enter accepts
            // that entry without adding a newline.
            editor.Type(" emulator.p\n");
            Assert.Equal("coroutine.yield Emulator.PeekByte", editor.Text);
            // Escape closes the list and leaves "lo" as typed, so the next Enter is an ordinary
            // newline.
            editor.Type(" lo\x1b");
            Assert.False(editor.AutoCActive);
            Assert.Equal(wordChars, editor.WordChars);
            editor.Type("\n");
            Assert.Equal("coroutine.yield Emulator.PeekByte lo\r\n", editor.Text);
        }

        [Fact]
        public void InsertIntoReplacesAnEmptyLineFillsABlankOneOrAddsALineBelow()
        {
            var editor = new Editor();
            // The editor is empty, so the text fills it and the caret ends after it, at 5.
            editor.InsertInto("x = 1");
            Assert.Equal("x = 1", editor.Text);
            Assert.Equal(5, editor.CurrentPosition);

            editor.Text = "a\r\n  ";
            editor.CurrentPosition = 3;
            // The caret sits on a line of only spaces, so the template fills that line. Every
            // template line gets the two-space indent, and '\t' becomes two more spaces.
            editor.InsertTemplateInto("if x then\r\n\tend");
            Assert.Equal("a\r\n  if x then\r\n    end", editor.Text);
            Assert.Equal(editor.TextLength, editor.CurrentPosition);

            editor.Text = "  a\r\nb";
            editor.CurrentPosition = 3;
            // "  a" is not blank, so "c" goes on a new line below with the same two-space indent.
            // The caret ends after it, at 5 + 3 = 8.
            editor.InsertInto("c");
            Assert.Equal("  a\r\n  c\r\nb", editor.Text);
            Assert.Equal(8, editor.CurrentPosition);
        }

        [Fact]
        public void ContextMenuCopiesCutsAndPastesUnlessCancelled()
        {
            var editor = new Editor { Text = "hello world" };
            editor.Select(6, 5);
            editor.Menu("copy");
            Assert.Equal("world", Clipboard.GetText());

            editor.Select(0, 6);
            // With the hook set to cancel, the cut leaves the text as it was.
            editor.Menu("cut", cancel: true);
            Assert.Equal("hello world", editor.Text);
            editor.Menu("cut");
            Assert.Equal("world", editor.Text);
            Assert.Equal("hello ", Clipboard.GetText());

            editor.Menu("paste", cancel: true);
            Assert.Equal("world", editor.Text);
            editor.CurrentPosition = 5;
            // Pasting at 5 appends the six characters, and the caret moves past them to 11.
            editor.Menu("paste");
            Assert.Equal("worldhello ", editor.Text);
            Assert.Equal(11, editor.CurrentPosition);
        }

        [Fact]
        public void OnlyBlockOpenersIndentTheNextLine()
        {
            // An opener adds two spaces to its own line's indent, and other lines keep theirs. In
            // these cases a tab-indented opener gives two spaces, and "local function" adds no
            // indent.
            var indents = new[]
            {
                ("while x do", "  "), ("if x then", "  "), ("function f()", "  "), ("function(a)", "  "), ("  else", "    "),
                ("\tfunction g()", "  "), ("local function f()", ""), ("x = 1", ""), ("  print(done)", "  "),
            };
            foreach (var (line, indent) in indents)
            {
                var editor = new Editor();
                editor.Type(line + "\n");
                Assert.Equal(line + "\r\n" + indent, editor.Text);
            }
        }
    }
}

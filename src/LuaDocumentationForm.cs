/*
 * Shows LunarBind binding documentation in a window: AddDocumentation builds a documentation tree,
 * either global or from a given ScriptBindings, and PopulateFromDoc turns each DocItem into a
 * TreeView node, recursing into its SubDocs. Function and instance-object nodes get a two-string
 * Tag and a "Copy Signature" context menu. Clicking a node with a Tag fills the two text boxes and
 * enables the copy button. Clicking a node without one clears the boxes and dims the button again.
 * The copy button copies whatever the copy-text box holds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LunarBind.Documentation;

namespace Lua
{
    public class LuaDocumentationForm : Form
    {
        private IContainer components;
        private TreeView tv;
        private TextBox tbDocumentation;
        private Button bCopy;
        private TextBox tbCopyText;

        public LuaDocumentationForm()
        {
            InitializeComponent();

            // The button starts dimmed and disabled, using the same colours as the click handler's
            // no-Tag branch, until a node with a Tag is clicked.
            bCopy.BackColor = Color.FromArgb(55, 55, 55);
            bCopy.ForeColor = Color.DarkGray;
            bCopy.Enabled = false;

            tv.NodeMouseClick += Tv_NodeMouseClick;
        }

        /// <summary>
        /// The root is added by text only, with no key, so calling this twice adds two roots with
        /// the same text.
        /// </summary>
        public void AddDocumentation(string name = "Global")
        {
            var doc = LunarBind.Documentation.BindingDocumentation.CreateDocumentation();
            var node = tv.Nodes.Add(name);
            PopulateFromDoc(node, doc.SubDocs);
        }

        public void AddDocumentation(string name, LunarBind.ScriptBindings bindings)
        {
            var doc = LunarBind.Documentation.BindingDocumentation.CreateDocumentation(bindings);
            // The name is used as the root node's key, so a second call with the same name is
            // ignored and the first tree is kept.
            if (!tv.Nodes.ContainsKey(name))
            {
                var node = tv.Nodes.Add(name, name);
                PopulateFromDoc(node, doc.SubDocs);
            }

        }

        private void Tv_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node.Tag != null)
            {
                // The Tag is the array built in PopulateFromDoc: [0] is the copy string and [1] is
                // the detailed text.
                var tag = e.Node.Tag as String[];

                tbCopyText.Text = tag[0] ?? "";
                tbDocumentation.Text = tag[1] ?? "";

                bCopy.BackColor = Color.Gray;
                bCopy.ForeColor = Color.White;
                bCopy.Enabled = true;
            }
            else
            {
                tbCopyText.Text = "";
                tbDocumentation.Text = "";

                bCopy.BackColor = Color.FromArgb(55, 55, 55);
                bCopy.ForeColor = Color.DarkGray;
                bCopy.Enabled = false;
            }

            // This selects the clicked node for any mouse button, so a right-click that opens the
            // context menu also moves the selection.
            tv.SelectedNode = e.Node;
        }

        /// <summary>
        /// Depth-first: each item becomes a child of parentNode, and its own SubDocs are then added
        /// beneath it.
        /// </summary>
        public void PopulateFromDoc(TreeNode parentNode, List<LunarBind.Documentation.DocItem> docs)
        {
            foreach (var doc in docs)
            {
                TreeNode node = null;
                switch (doc.ItemType)
                {
                    case LunarBind.Documentation.DocItemType.Function:
                        node = parentNode.Nodes.Add(doc.Name + "()");

                        var nodeDoc = doc;

                        ContextMenu contextMenu = new ContextMenu();
                        contextMenu.MenuItems.Add(new MenuItem("Copy Signature", (o, e) => {
                            System.Windows.Forms.Clipboard.SetText(nodeDoc.CopyString);
                        }));

                        // [1] joins the definition, documentation and declaring type with blank
                        // lines between them. Trim drops the leading "\r\n\r\n" when
                        // DefinitionString is empty, so the text then starts at the documentation.
                        node.Tag = new String[]
                        {
                            doc.CopyString,
                            (doc.DefinitionString + "\r\n\r\n" + doc.DocumentationString + "\r\n\r\nDefined in Type: " + (doc.DeclaringType?.FullName ?? "Unknown")).Trim()
                        };

                        node.ContextMenu = contextMenu;
                        // The tooltip repeats [1] without the definition line.
                        node.ToolTipText = (doc.DocumentationString + "\r\n\r\nDefined in Type: " + (doc.DeclaringType?.FullName ?? "Unknown")).Trim();
                        break;
                    case DocItemType.InstanceObject:
                        node = parentNode.Nodes.Add(doc.Name);

                        var nodeDocInst = doc;

                        ContextMenu contextMenu2 = new ContextMenu();
                        contextMenu2.MenuItems.Add(new MenuItem("Copy Signature", (o, e) => {
                            System.Windows.Forms.Clipboard.SetText(nodeDocInst.CopyString);
                        }));

                        node.Tag = new String[]
                        {
                            doc.CopyString,
                            (doc.DefinitionString + "\r\n\r\n" + doc.DocumentationString + "\r\n\r\nDefined in Type: " + (doc.DeclaringType?.FullName ?? "Unknown")).Trim()
                        };

                        node.ContextMenu = contextMenu2;
                        node.ToolTipText = (doc.DocumentationString + "\r\n\r\nDefined in Type: " + (doc.DeclaringType?.FullName ?? "Unknown")).Trim();
                        break;
                    // Enum, StaticType and Table nodes carry no Tag or menu, so clicking them
                    // clears both text boxes.
                    case DocItemType.Enum:
                        node = parentNode.Nodes.Add("(Enum) " + doc.Name);
                        break;
                    case DocItemType.StaticType:
                    case DocItemType.Table:
                        node = parentNode.Nodes.Add(doc.Name);
                        break;
                    case DocItemType.None:
                        // Items of type None stay in the tree but are prefixed and drawn in red.
                        node = parentNode.Nodes.Add("WARNING: " + doc.Name);
                        node.ForeColor = Color.Red;
                        break;
                }

                PopulateFromDoc(node, doc.SubDocs);
            }
        }


        private void bCopy_Click(object sender, EventArgs e)
        {
            // For a tagged node this is the Tag's copy string, as shown in tbCopyText.
            System.Windows.Forms.Clipboard.SetText(this.tbCopyText.Text);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The tree is anchored on all sides and grows with the form, while the text boxes and
        /// button stay pinned top-right. The icon is loaded from the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LuaDocumentationForm));
            this.tv = new System.Windows.Forms.TreeView();
            this.tbDocumentation = new System.Windows.Forms.TextBox();
            this.bCopy = new System.Windows.Forms.Button();
            this.tbCopyText = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // tv
            // 
            this.tv.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tv.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.tv.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tv.ForeColor = System.Drawing.Color.White;
            this.tv.Location = new System.Drawing.Point(12, 12);
            this.tv.Name = "tv";
            this.tv.Size = new System.Drawing.Size(314, 443);
            this.tv.TabIndex = 0;
            // 
            // tbDocumentation
            // 
            this.tbDocumentation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.tbDocumentation.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.tbDocumentation.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbDocumentation.ForeColor = System.Drawing.Color.White;
            this.tbDocumentation.Location = new System.Drawing.Point(332, 12);
            this.tbDocumentation.Multiline = true;
            this.tbDocumentation.Name = "tbDocumentation";
            this.tbDocumentation.ReadOnly = true;
            this.tbDocumentation.Size = new System.Drawing.Size(376, 364);
            this.tbDocumentation.TabIndex = 1;
            // 
            // bCopy
            // 
            this.bCopy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bCopy.BackColor = System.Drawing.Color.Gray;
            this.bCopy.FlatAppearance.BorderSize = 0;
            this.bCopy.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bCopy.Font = new System.Drawing.Font("Segoe UI", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCopy.ForeColor = System.Drawing.Color.White;
            this.bCopy.Location = new System.Drawing.Point(464, 408);
            this.bCopy.Name = "bCopy";
            this.bCopy.Size = new System.Drawing.Size(102, 47);
            this.bCopy.TabIndex = 18;
            this.bCopy.TabStop = false;
            this.bCopy.Tag = "color:light1";
            this.bCopy.Text = "📋";
            this.bCopy.UseVisualStyleBackColor = false;
            this.bCopy.Click += new System.EventHandler(this.bCopy_Click);
            // 
            // tbCopyText
            // 
            this.tbCopyText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.tbCopyText.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.tbCopyText.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbCopyText.ForeColor = System.Drawing.Color.White;
            this.tbCopyText.Location = new System.Drawing.Point(332, 382);
            this.tbCopyText.Name = "tbCopyText";
            this.tbCopyText.ReadOnly = true;
            this.tbCopyText.Size = new System.Drawing.Size(376, 20);
            this.tbCopyText.TabIndex = 19;
            // 
            // LuaDocumentationForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(96, 96, 96);
            this.ClientSize = new System.Drawing.Size(720, 467);
            this.Controls.Add(this.tbCopyText);
            this.Controls.Add(this.bCopy);
            this.Controls.Add(this.tbDocumentation);
            this.Controls.Add(this.tv);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(736, 506);
            this.Name = "LuaDocumentationForm";
            this.Text = "Lua Documentation";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

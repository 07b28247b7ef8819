// Stand-in for the DevExpress editors, which no registry here serves: only what MainForm uses,
// built on the Windows Forms ComboBox.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
}

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { DropDown }

    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind) { }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    using DevExpress.XtraEditors.Controls;

    public class RepositoryItemComboBox : ISupportInitialize
    {
        public ComboBox.ObjectCollection Items;
        public List<EditorButton> Buttons = new List<EditorButton>();

        public RepositoryItemComboBox(ComboBox owner) {
            Items = owner.Items;
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.XtraEditors
{
    using DevExpress.XtraEditors.Repository;

    public class ComboBoxEdit : ComboBox
    {
        readonly ToolTip toolTip = new ToolTip { ShowAlways = true };

        public ComboBoxEdit() {
            Properties = new RepositoryItemComboBox(this);
        }

        public RepositoryItemComboBox Properties { get; }

        /// <summary>
        /// The selected item, or the typed text where it differs from that item.
        /// </summary>
        public object EditValue {
            get { return SelectedItem != null && SelectedItem.ToString() == Text ? SelectedItem : Text; }
            set {
                SelectedIndex = Items.IndexOf(value);
                Text = Convert.ToString(value);
            }
        }

        public string ToolTip {
            get { return toolTip.GetToolTip(this); }
            set { toolTip.SetToolTip(this, value); }
        }

        /// <summary>
        /// Raises Validating and, unless it was cancelled, Validated; tells whether the value passed.
        /// </summary>
        public bool DoValidate() {
            CancelEventArgs e = new CancelEventArgs();
            OnValidating(e);
            if (e.Cancel) return false;
            OnValidated(EventArgs.Empty);
            return true;
        }
    }
}

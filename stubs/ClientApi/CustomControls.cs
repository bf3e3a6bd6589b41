// Stand-in for the desktop client program's libraries: custom controls (namespace
// VMware.CustomControls), written only from what the plug-in calls. Not the client's code.
// The many designer properties are plain stored values; only the behaviour the plug-in relies
// on is implemented.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace VMware.CustomControls
{
    public enum ItemStyle { Default, Normal, Invalid }
    public enum CheckBoxState { Unchecked, Checked }
    public enum HeaderDrawStyle { Normal }
    public enum ColumnStyle { Text }
    public enum LinkBehavior { HoverUnderline }
    public enum TextBoxType { None, Normal }

    /// <summary>Kept in ListViewItem.Tag: the row's style and the caller's own object.</summary>
    public class ItemInfo
    {
        public ItemStyle Style { get; set; }
        public object Tag { get; set; }
    }

    /// <summary>The content of one cell (kept in its ListViewSubItem.Tag): text lines and an image index.
    /// Changing the text also changes the cell's Text.</summary>
    public class TextObject
    {
        private readonly List<string> _texts = new List<string>();
        private readonly ListViewItem.ListViewSubItem _cell;

        internal TextObject(ListViewItem.ListViewSubItem cell, string text)
        {
            _cell = cell;
            ImageIndex = -1;
            Add(text);
        }

        public object TagRow { get; set; }
        public int ImageIndex { get; set; }

        public void ClearTextList()
        {
            _texts.Clear();
            _cell.Text = "";
        }

        public void Add(string text)
        {
            _texts.Add(text);
            _cell.Text = string.Join(" ", _texts);
        }
    }

    public class LinkLabelEx : LinkLabel { }

    public class PanelEx : Panel
    {
        public PanelEx()
        {
            BorderStyleEx = Border3DStyle.Raised;
            Side = Border3DSide.All;
        }

        public Border3DStyle BorderStyleEx { get; set; }
        public Border3DSide Side { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, BorderStyleEx, Side);
        }
    }

    /// <summary>A label that can show a loading state.</summary>
    public class LoadingLabel : Control
    {
        public bool Loading { get; set; }
        public ContentAlignment TextAlignment { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextFormatFlags f = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine;
            if (TextAlignment == ContentAlignment.MiddleRight || TextAlignment == ContentAlignment.TopRight || TextAlignment == ContentAlignment.BottomRight) f |= TextFormatFlags.Right;
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, f);
        }
    }

    public class ColumnHeaderExCollection
    {
        private readonly List<ColumnHeaderEx> _list = new List<ColumnHeaderEx>();
        public void Add(ColumnHeaderEx column) { _list.Add(column); }
        public int Count { get { return _list.Count; } }
        public ColumnHeaderEx this[int index] { get { return _list[index]; } }
    }

    /// <summary>A column header with its own list of cell images.</summary>
    public class ColumnHeaderEx : ColumnHeader
    {
        internal readonly List<Image> ColumnImages = new List<Image>();

        /// <summary>Appends an image; cells of this column show image number TextObject.ImageIndex.</summary>
        public void AddColumnImage(Image img) { ColumnImages.Add(img); }

        /// <summary>Sets the column's width.</summary>
        public int WidthEx { get { return Width; } set { Width = value; } }

        public bool AllowDuplicateText { get; set; }
        public bool AntiAliasedText { get; set; }
        public bool CanCollapseExpand { get; set; }
        public bool CanDisposeFont { get; set; }
        public bool CanDrag { get; set; }
        public bool CanEdit { get; set; }
        public bool CanEditMultiSelect { get; set; }
        public bool CanResize { get; set; }
        public bool CanShowHide { get; set; }
        public bool CanSort { get; set; }
        public bool Custom { get; set; }
        public bool Disabled { get; set; }
        public bool HasCheckBox { get; set; }
        public bool HasMultiLineText { get; set; }
        public bool HasRadioButton { get; set; }
        public bool Hidden { get; set; }
        public bool IntegralHeight { get; set; }
        public bool LinkLabel { get; set; }
        public bool Selected { get; set; }
        public bool TextWrap { get; set; }
        public bool ValidateValue { get; set; }
        public Image CheckBoxImage { get; set; }
        public Image CollapseExpandImage { get; set; }
        public Image ColumnImage { get; set; }
        public Image ColumnImageEx { get; set; }
        public Image HeaderImage { get; set; }
        public Image RadioButtonImage { get; set; }
        public int CheckBoxImageCount { get; set; }
        public int CollapseExpandImageCount { get; set; }
        public int ColumnImageCount { get; set; }
        public int ColumnImageCountEx { get; set; }
        public int HdrColumnImageCount { get; set; }
        public int HdrImageIndex { get; set; }
        public int ImageOffset { get; set; }
        public int RadioButtonImageCount { get; set; }
        public Color CheckBoxTransparentColor { get; set; }
        public Color CollapseExpandTransparentColor { get; set; }
        public Color LinkColor { get; set; }
        public Color RadioButtonTransparentColor { get; set; }
        public Color TransparentColor { get; set; }
        public CheckBoxState CheckBoxState { get; set; }
        public HeaderDrawStyle ColumnDrawStyle { get; set; }
        public ColumnStyle ColumnStyle { get; set; }
        public LinkBehavior LinkBehavior { get; set; }
        public TextBoxType TextBoxType { get; set; }
        public SortOrder SortOrder { get; set; }
        public object TagEx { get; set; }
        public string TextEx { get; set; }
        public string ToolTip { get; set; }
    }

    /// <summary>
    /// A details list whose cells hold TextObjects. Drawn by the owner: each cell shows its text and,
    /// if its TextObject has an image index, that image of its ColumnHeaderEx; rows whose ItemInfo
    /// style is Invalid are greyed.
    /// </summary>
    public class ListViewEx : ListView
    {
        private readonly ColumnHeaderExCollection _columnsEx = new ColumnHeaderExCollection();

        public ListViewEx()
        {
            OwnerDraw = true;
        }

        public ColumnHeaderExCollection ColumnsEx { get { return _columnsEx; } }

        /// <summary>Puts text into the cell at columnIndex (0 = the item's own cell) and returns its TextObject.</summary>
        public TextObject AddTextSubItem(ListViewItem item, object reserved, int columnIndex, string text)
        {
            while (item.SubItems.Count <= columnIndex)
            {
                item.SubItems.Add("");
            }
            ListViewItem.ListViewSubItem cell = item.SubItems[columnIndex];
            TextObject textObject = new TextObject(cell, text);
            cell.Tag = textObject;
            return textObject;
        }

        /// <summary>As AddTextSubItem, and the cell shows image number imageIndex of its column.</summary>
        public TextObject AddSubItemEx(ListViewItem item, object reserved1, string text, object reserved2, int columnIndex, int imageIndex)
        {
            TextObject textObject = AddTextSubItem(item, reserved1, columnIndex, text);
            textObject.ImageIndex = imageIndex;
            return textObject;
        }

        public void RemoveItem(ListViewItem item, bool reserved)
        {
            Items.Remove(item);
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawColumnHeader(e);
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            if (View != View.Details) e.DrawDefault = true;
            base.OnDrawItem(e);
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            base.OnDrawSubItem(e);
            if (e.Item == null || e.SubItem == null) return;
            bool selected = e.Item.Selected;
            ItemInfo info = e.Item.Tag as ItemInfo;
            Color fore = selected ? SystemColors.HighlightText
                : (info != null && info.Style == ItemStyle.Invalid) ? SystemColors.GrayText : ForeColor;
            using (Brush back = new SolidBrush(selected ? SystemColors.Highlight : BackColor))
            {
                e.Graphics.FillRectangle(back, e.Bounds);
            }
            Rectangle r = e.Bounds;
            TextObject textObject = e.SubItem.Tag as TextObject;
            ColumnHeaderEx column = e.ColumnIndex < Columns.Count ? Columns[e.ColumnIndex] as ColumnHeaderEx : null;
            if (textObject != null && column != null && textObject.ImageIndex >= 0 && textObject.ImageIndex < column.ColumnImages.Count)
            {
                Image img = column.ColumnImages[textObject.ImageIndex];
                if (img != null)
                {
                    int h = System.Math.Min(img.Height, r.Height);
                    e.Graphics.DrawImage(img, r.Left + 2, r.Top + (r.Height - h) / 2, h * img.Width / System.Math.Max(1, img.Height), h);
                    r = new Rectangle(r.Left + h + 4, r.Top, System.Math.Max(0, r.Width - h - 4), r.Height);
                }
            }
            TextRenderer.DrawText(e.Graphics, e.SubItem.Text, Font, r, fore,
                TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.Left);
        }

        // Designer properties (stored values only).
        public bool AlwaysFireBeforeAfterSelectEvent { get; set; }
        public bool AntiAliasedText { get; set; }
        public bool ApplyMultiSelectionChanges { get; set; }
        public bool AutoResizeVertical { get; set; }
        public bool AutoSizeColumn { get; set; }
        public bool AutoSizeLastCol { get; set; }
        public bool CacheFilteredItems { get; set; }
        public bool CanSelectColumn { get; set; }
        public bool CanSelectSubItem { get; set; }
        public bool CanShowHeaderContextMenu { get; set; }
        public bool CenterDraw { get; set; }
        public bool ChangeSelectionOnRightClick { get; set; }
        public bool ComboBoxAutoSuggest { get; set; }
        public bool DefaultShowFiltering { get; set; }
        public bool DesignProp { get; set; }
        public bool DoubleBuffer { get; set; }
        public bool DrawGrid { get; set; }
        public bool EnableClipboardCopying { get; set; }
        public bool EnableContextMenu { get; set; }
        public bool EnableDelete { get; set; }
        public bool EnableDrag { get; set; }
        public bool EnableRename { get; set; }
        public bool EnableSetRedraw { get; set; }
        public bool EnableShowInView { get; set; }
        public bool EnableShowInViewColor { get; set; }
        public bool EnableSubitemSelection { get; set; }
        public bool EndDrag { get; set; }
        public bool EndTrack { get; set; }
        public bool EscapeEdit { get; set; }
        public bool HasEmbeddedControls { get; set; }
        public bool HasFilterControl { get; set; }
        public bool InitialExpandState { get; set; }
        public bool InsertItems { get; set; }
        public bool IntegralHeight { get; set; }
        public bool Loading { get; set; }
        public bool MatrixView { get; set; }
        public bool PropagateCheckboxStates { get; set; }
        public bool RemoveSelectionOnClick { get; set; }
        public bool RemovingItems { get; set; }
        public bool SavePropWhenDestroyed { get; set; }
        public bool SavePropWhenModified { get; set; }
        public bool ShowLines { get; set; }
        public bool TopLevelContextMenu { get; set; }
        public bool UseDefaultLinkColor { get; set; }
        public bool UseHeaderFont { get; set; }
        public bool UseInitialExpandState { get; set; }
        public Font CategoryFont { get; set; }
        public ColumnHeaderEx CollapseExpandColumn { get; set; }
        public object DefaultFilterColumns { get; set; }
        public int DefaultImageColumn { get; set; }
        public int DefaultImageColumnIndex { get; set; }
        public int DefaultInlineEditColumnIndex { get; set; }
        public int HeaderControlHeight { get; set; }
        public int HeaderControlIntegral { get; set; }
        public int ItemHeight { get; set; }
        public int MaxLengthInlineEditing { get; set; }
        public int SubitemSelectionIndex { get; set; }
        public string DisplayMessage { get; set; }
        public string HeaderColumnsWidthProp { get; set; }
        public string SortedColumnProp { get; set; }
        public HeaderDrawStyle HeaderDrawStyle { get; set; }
    }
}

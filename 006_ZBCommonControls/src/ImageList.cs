using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;

namespace ZBCommonControls
{
    /// <summary>
    /// Owner-drawn list shown in a ComboBox's drop-down: each row is an ImageComboItem drawn with
    /// its 16x16 image and its text; SeparatorItem rows are painted on their BackColour.
    /// </summary>
    public class ImageList : ListBox
    {
        public ImageList()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            ItemHeight = 16;
            BorderStyle = BorderStyle.None;
            IntegralHeight = false;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // An empty list still asks to draw row -1.
            if (e.Index < 0 || e.Index >= Items.Count)
                return;

            ImageComboItem item = Items[e.Index] as ImageComboItem;
            SeparatorItem separator = item as SeparatorItem;
            Brush textBrush;
            if (separator != null)
            {
                using (Brush back = new SolidBrush(separator.BackColour))
                    e.Graphics.FillRectangle(back, e.Bounds);
                textBrush = new SolidBrush(ForeColor);
            }
            else
            {
                e.DrawBackground();
                textBrush = (e.State & DrawItemState.Selected) != 0 ? new SolidBrush(SystemColors.HighlightText) : new SolidBrush(ForeColor);
            }

            int textLeft = e.Bounds.X + 2;
            if (item != null && item.Image != null)
            {
                e.Graphics.DrawImage(item.Image, e.Bounds.X + 2, e.Bounds.Y, 16, 16);
                textLeft += 18;
            }
            string text = item != null ? item.Item : Convert.ToString(Items[e.Index]);
            e.Graphics.DrawString(text, Font, textBrush, textLeft, e.Bounds.Y + 1);
            textBrush.Dispose();
        }

        /// <summary>
        /// Designer editor for ComboBox.Items: the entries it adds are ImageComboItem.
        /// </summary>
        public class ImageComboItemEditor : CollectionEditor
        {
            public ImageComboItemEditor(Type type)
                : base(type)
            {
            }

            protected override Type CreateCollectionItemType()
            {
                return typeof(ImageComboItem);
            }
        }
    }
}

using System.Drawing;

namespace ZBCommonControls
{
    /// <summary>
    /// One entry of a ComboBox: the text shown (Item), the key it is found by and an optional
    /// 16x16 image.
    /// </summary>
    public class ImageComboItem
    {
        private string _item = string.Empty;
        private string _key = string.Empty;
        private Image _image;

        public string Item
        {
            get { return _item; }
            set { _item = value; }
        }

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public Image Image
        {
            get { return _image; }
            set { _image = value; }
        }

        /// <summary>
        /// The list and ComboBox.OnSelectedIndexChanged show an item through ToString.
        /// </summary>
        public override string ToString()
        {
            return _item;
        }
    }

    /// <summary>
    /// A heading row of a ComboBox list, painted on its own back colour; it cannot be selected.
    /// </summary>
    public class SeparatorItem : ImageComboItem
    {
        private Color _backColour;

        public Color BackColour
        {
            get { return _backColour; }
            set { _backColour = value; }
        }
    }
}

namespace ZBCommonControls
{
    /// <summary>
    /// Look a Button paints: Normal, mouse over, pressed, focused or disabled.
    /// </summary>
    public enum ControlState
    {
        Normal,
        Over,
        Click,
        Focused,
        Disabled
    }

    /// <summary>
    /// How DrawingHelper.GetGradientBrush fills with a GradientInfo's two colours.
    /// </summary>
    public enum GradientStyle
    {
        /// <summary>Solid Color1.</summary>
        None,
        /// <summary>Color1 to Color2 along Angle.</summary>
        Normal,
        /// <summary>Two bands along Angle split in the middle: Color1 fading to the mix, then Color2 fading back to Color1.</summary>
        GlassVariant,
        /// <summary>Color1 at both ends and Color2 in the middle, along Angle.</summary>
        Middle,
        /// <summary>Top to bottom: a light shine of Color1 over the top half, Color2 below.</summary>
        TopShine,
        /// <summary>Left to right: Color2 on the left half, Color1 with a light shine on the right half.</summary>
        RightShine,
        /// <summary>Top to bottom: Color1 at top and bottom and Color2 in the middle.</summary>
        VerticalCenter,
        /// <summary>Color1 at the top to Color2 at the bottom.</summary>
        Vertical
    }

    /// <summary>
    /// Kind of each position of a date/time edit template; MaskChar is a fixed separator and the
    /// value an unset field has.
    /// </summary>
    public enum DataType
    {
        MaskChar,
        Hour,
        Minute,
        Second,
        Day,
        Month,
        Year
    }

    /// <summary>
    /// Characters ZBTextBox accepts: Normal and Alphanumeric take anything.
    /// </summary>
    public enum TypeAllowed
    {
        Normal,
        Alphanumeric,
        IntegerOnly,
        Decimal,
        FileName
    }

    /// <summary>
    /// Decimal separator of ZBTextBox; the value is the character code.
    /// </summary>
    public enum DecimalCharacter
    {
        Comma = 44,
        Dot = 46
    }
}

namespace ZBCommonControls.Enums
{
    /// <summary>
    /// Where a Group draws its header band.
    /// </summary>
    public enum HeaderPosition
    {
        Top
    }
}

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// Text highlight colours, named as the highlight buttons of the ribbon. NoColor is zero, so an
    /// unset highlight means none.
    /// </summary>
    public enum HighlightColor
    {
        NoColor = 0,
        Yellow = 1,
        BrightGreen = 2,
        Turquoise = 3,
        Pink = 4,
        Blue = 5,
        Red = 6,
        DarkBlue = 7,
        Teal = 8,
        Green = 9,
        Violet = 10,
        DarkRed = 11,
        DarkYellow = 12,
        DarkGray = 13,
        LightGray = 14,
        Black = 15,
    }

    /// <summary>
    /// Vertical placement of a cell's content.
    /// </summary>
    public enum CellVerticalAlignment
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
    }

    /// <summary>
    /// How a row height is applied. Note the spelling of Atleast, unlike LineSpacingType.AtLeast.
    /// </summary>
    public enum HeightType
    {
        Auto = 0,
        Atleast = 1,
        Exactly = 2,
    }

    /// <summary>
    /// The document formats that LoadAsync and SaveAsync handle.
    /// </summary>
    public enum FormatType
    {
        Word2007 = 0,
        Word2003 = 1,
        Rtf = 2,
        Txt = 3,
        Html = 4,
        WordML = 5,
        Xaml = 6,
    }

    /// <summary>
    /// Where the selection starts: in plain text or inside a table cell.
    /// </summary>
    public enum EditingContextType
    {
        Text = 0,
        Table = 1,
    }

    /// <summary>
    /// Border line styles.
    /// </summary>
    internal enum LineStyle
    {
        None = 0,
        Single,
        Dot,
        DashSmallGap,
        DashLargeGap,
        DashDot,
        DashDotDot,
        Double,
        Triple,
        ThinThickSmallGap,
        ThickThinSmallGap,
        ThinThickThinSmallGap,
        ThinThickMediumGap,
        ThickThinMediumGap,
        ThinThickThinMediumGap,
        ThinThickLargeGap,
        ThickThinLargeGap,
        ThinThickThinLargeGap,
        SingleWavy,
        DoubleWavy,
        DashDotStroked,
        Emboss3D,
        Engrave3D,
        Outset,
        Inset,
        Thick,
    }

    /// <summary>
    /// The kind of change an undo record describes.
    /// </summary>
    internal enum Actions
    {
        List = 0,
    }

    /// <summary>
    /// Number or bullet style of a list level.
    /// </summary>
    internal enum ListLevelPattern
    {
        Arabic = 0,
        UpRoman = 1,
        LowRoman = 2,
        UpLetter = 3,
        LowLetter = 4,
        Bullet = 5,
        None = 6,
    }

    /// <summary>
    /// What follows a list number.
    /// </summary>
    internal enum FollowCharacterType
    {
        Tab = 0,
        Space = 1,
        None = 2,
    }
}

namespace SELREVEX.SH.Ogl.Rehber
{
    /// <summary>
    /// Underline style of a text run.
    /// </summary>
    public enum Underline
    {
        None = 0,
        Single = 1,
        Double = 2,
    }
}

namespace SELREVEX.Win.Helper.Rehber
{
    /// <summary>
    /// Overrides the reading direction of a text run.
    /// </summary>
    internal enum BiDirectionalOverride
    {
        None = 0,
        LTR = 1,
        RTL = 2,
    }
}

namespace SELREVEX.DIO.Helper.Rehber
{
    /// <summary>
    /// Language of a text run, by Windows locale id.
    /// </summary>
    internal enum LanguageID
    {
        None = 0,
        Arabic = 0x0401,
        EnglishUS = 0x0409,
        Hebrew = 0x040D,
        Turkish = 0x041F,
    }
}

// Stand-in for TextMeshPro's enums (alignment, font styles, overflow), with TMP's own values.
using System;

namespace TMPro
{
    /// <summary>
    /// TextMeshPro's justified, flush, baseline and capline alignments are not defined here.
    /// </summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        Left = 513,
        Center = 514,
        Right = 516,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028,
        MidlineLeft = 4097,
        Midline = 4098,
        MidlineRight = 4100,
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64,
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
        Masking = 2,
        Truncate = 3,
    }
}

/*
 * Defines a drawing-side enum whose members take their integer values from the matching StitchType
 * members. A point kind and a stitch kind can therefore be converted to each other with plain int
 * casts. PointTypes keeps no numbers of its own.
 */
using TordaVio.Classes.TefFormat;

namespace BelvoFen.Classes.Drawing
{
    /// <summary>
    /// Each member is a cast of the StitchType member of the same name. Renumbering a StitchType
    /// member moves the matching value here with it, and casting either way keeps the meaning.
    /// </summary>
    internal enum PointTypes
    {
        NONE                 = (int)StitchType.None,
        NORMAL               = (int)StitchType.Normal,
        COLORCHANGE          = (int)StitchType.ColorChange,
        COLUMNSIDEA          = (int)StitchType.ColumnSideA,
        COLUMNSIDEB          = (int)StitchType.ColumnSideB,
        /// <summary>
        /// The values jump from 4 to 9 because StitchType defines no members for 5 through 8.
        /// Casting 5 to PointTypes gives an unnamed value.
        /// </summary>
        NEEDLEUP             = (int)StitchType.NeedleUp,
        TRIM                 = (int)StitchType.Trim,
        ARCNORMAL            = (int)StitchType.ArcNormal,
        COLUMNARCSIDEA       = (int)StitchType.ColumnArcSideA,
        COLUMNARCSIDEB       = (int)StitchType.ColumnArcSideB,
        END                  = (int)StitchType.End,
        STONE                = (int)StitchType.Stone,
        NEWCOLUMN            = (int)StitchType.NewColumn,
        NEWARCCOLUMN         = (int)StitchType.NewArcColumn,
        COLUMNPOINT          = (int)StitchType.ColumnPoint,
        ALL                  = (int)StitchType.All,
        CONNECTOR            = (int)StitchType.Connector,
        ARCFILLPOINT         = (int)StitchType.ArcFillPoint,
        ONECLICKCOLUMN       = (int)StitchType.OneClickColumn,
        FILLPOINT            = (int)StitchType.FillPoint,
        VOIDFILLPOINT        = (int)StitchType.VoidFillPoint,
        FIRSTVOIDFILLPOINT   = (int)StitchType.FirstVoidFillPoint,
        NEWFILLPOINT         = (int)StitchType.NewFillPoint,
        LOCKSTART            = (int)StitchType.LockStart,
        LOCKEND              = (int)StitchType.LockEnd,
        FLOODFILL            = (int)StitchType.FloodFill,
        OUTLINE              = (int)StitchType.Outline,
        COLUMNOUTLINE        = (int)StitchType.ColumnOutline,
        NORMALOUTLINE        = (int)StitchType.NormalOutline,
        CHAIN                = (int)StitchType.Chain,
        ARCCHAIN             = (int)StitchType.ArcChain,
        COLUMNCONTSIDE1      = (int)StitchType.ColumnContSide1,
        COLUMNCONTSIDE2      = (int)StitchType.ColumnContSide2,
        MAGICWAND            = (int)StitchType.MagicWand,
        COLUMNCONTADVSIDE1   = (int)StitchType.ColumnContAdvSide1,
        COLUMNCONTADVSIDE2   = (int)StitchType.ColumnContAdvSide2,
    }
}

/*
 * Holds shared numeric constants and two enums for the format code. One enum lists embroidery file
 * kinds, numbered by position; the other lists stitch kinds with fixed numbers that the
 * drawing-side PointTypes enum copies.
 */
using System;

namespace TordaVio.Classes.TefFormat
{
    public static class Constants
    {
        public const double PI = 3.141592654;
        /// <summary>
        /// Because this is a const, code that uses it takes the value 100 when that code is
        /// compiled.
        /// </summary>
        public const Int32 MAXMARKS = 100;

    }

    /// <summary>
    /// No values are given, so members number from zero in order: DST is 0, PES is 2 and TAP is 22.
    /// Inserting or reordering a member changes every later number.
    /// </summary>
    public enum EmbFileType
    {
        DST,
        TEF,
        PES,
        EXP,
        XXX,
        SEW,
        HUS,
        PCS,
        JEF,
        CSD,
        PCM,
        PEC,
        SHV,
        U01,
        EMD,
        DSB,
        DSZ,
        INB,
        KSM,
        SST,
        PHB,
        PLT,
        TAP
    }

    /// <summary>
    /// The numbers are explicit and skip 5 through 8. PointTypes casts each member, so renumbering
    /// one here renumbers it there too.
    /// </summary>
    public enum StitchType
    {
        None                = 0,
        Normal              = 1,
        ColorChange         = 2,
        ColumnSideA         = 3,
        ColumnSideB         = 4,
        NeedleUp            = 9,
        Trim                = 10,
        ArcNormal           = 11,
        ColumnArcSideA      = 12,
        ColumnArcSideB      = 13,
        End                 = 14,
        Stone               = 15,
        NewColumn           = 16,
        NewArcColumn        = 17,
        ColumnPoint         = 18,
        All                 = 19,
        Connector           = 20,
        ArcFillPoint        = 21,
        OneClickColumn      = 22,
        FillPoint           = 23,
        VoidFillPoint       = 24,
        FirstVoidFillPoint  = 25,
        NewFillPoint        = 26,
        LockStart           = 27,
        LockEnd             = 28,
        FloodFill           = 29,
        Outline             = 30,
        ColumnOutline       = 31,
        NormalOutline       = 32,
        Chain               = 33,
        ArcChain            = 34,
        ColumnContSide1     = 35,
        ColumnContSide2     = 36,
        MagicWand           = 37,
        ColumnContAdvSide1  = 38,
        ColumnContAdvSide2  = 39,
    }

}

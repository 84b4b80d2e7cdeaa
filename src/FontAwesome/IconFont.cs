namespace BelvoFen.FontAwesome
{
    /// <summary>
    /// Font Awesome glyphs used by the pages (font family "FA").
    /// </summary>
    static class IconFont
    {
        public const string SlidersH = "\uf1de";
    }
}

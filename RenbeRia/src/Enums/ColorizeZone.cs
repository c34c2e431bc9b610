namespace mprColorizer.Enums
{
    /// <summary>
    /// Which parts of an element are coloured
    /// </summary>
    public enum ColorizeZone
    {
        /// <summary>Faces and edges</summary>
        All,

        /// <summary>Edges (cut and projection lines)</summary>
        Edges,

        /// <summary>Faces (cut and surface patterns)</summary>
        Faces
    }
}

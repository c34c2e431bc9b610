namespace RenbeRia.Models.RebarShapeMap
{
    /// <summary>
    /// An entry of a rebar shape map list: a shape or hook type, or the automatic choice
    /// </summary>
    public interface IRebarShapeMapHolder
    {
        /// <summary>
        /// Name of the type; empty for the automatic choice
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Name shown to the user
        /// </summary>
        string DisplayName { get; }
    }
}

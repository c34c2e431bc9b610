namespace RenbeRia.Enums
{
    /// <summary>
    /// How the categories and the parameter conditions of a filter are joined
    /// </summary>
    public enum AndOr
    {
        /// <summary>Both must match</summary>
        And,

        /// <summary>Either may match</summary>
        Or
    }

    /// <summary>
    /// Which of several conditions must match
    /// </summary>
    public enum AllAny
    {
        /// <summary>Every condition</summary>
        All,

        /// <summary>At least one condition</summary>
        Any
    }

    /// <summary>
    /// Comparison of a parameter condition (written to XML by name)
    /// </summary>
    public enum ParameterEqualityType
    {
        /// <summary>Equal to one of the values</summary>
        Equal,

        /// <summary>Equal to none of the values</summary>
        NotEqual,

        /// <summary>Less than a value</summary>
        Less,

        /// <summary>Less than or equal to a value</summary>
        LessOrEqual,

        /// <summary>More than a value</summary>
        More,

        /// <summary>More than or equal to a value</summary>
        MoreOrEqual,

        /// <summary>Contains a value</summary>
        Contains,

        /// <summary>Does not contain a value</summary>
        NotContains,

        /// <summary>The element has the parameter</summary>
        Presence,

        /// <summary>The element does not have the parameter</summary>
        Absence
    }

    /// <summary>
    /// Documents that are saved automatically
    /// </summary>
    public enum AutosaveDocument
    {
        /// <summary>Projects</summary>
        Project,

        /// <summary>Families</summary>
        Family,

        /// <summary>Projects and families</summary>
        ProjectAndFamily
    }

    /// <summary>
    /// Theme of the host's interface
    /// </summary>
    public enum RevitTheme
    {
        /// <summary>Light</summary>
        Light,

        /// <summary>Dark</summary>
        Dark
    }

    /// <summary>
    /// Where elements are taken from when the user chooses them
    /// </summary>
    public enum ElementsSelectionScope
    {
        /// <summary>The elements selected before the command</summary>
        PreSelected,

        /// <summary>Elements the user selects now</summary>
        Selected,

        /// <summary>All elements of the active view</summary>
        InActiveView,

        /// <summary>All elements of the model</summary>
        InModel
    }

    /// <summary>
    /// Layout of <see cref="View.Controls.ElementApplyFilterControl"/>
    /// </summary>
    public enum ElementApplyFilterControlOrientation
    {
        /// <summary>Side by side</summary>
        Horizontal,

        /// <summary>One under another</summary>
        Vertical
    }

    /// <summary>
    /// Parts of the filter that <see cref="View.Controls.ElementApplyFilterControl"/> shows
    /// </summary>
    public enum ElementApplyFilterControlScope
    {
        /// <summary>Categories and parameter conditions</summary>
        CategoriesAndParameters,

        /// <summary>Categories only</summary>
        Categories,

        /// <summary>Parameter conditions only</summary>
        Parameters
    }

    /// <summary>
    /// Kinds of bar shapes, found by their style and number of segments
    /// </summary>
    public enum RebarNamedShape
    {
        /// <summary>A straight bar (one segment)</summary>
        Straight,

        /// <summary>A bar bent once (two segments)</summary>
        LShaped,

        /// <summary>A bar bent twice (three segments)</summary>
        UShaped,

        /// <summary>A stirrup or tie</summary>
        Stirrup
    }
}

namespace LanleTroAPI.Abstractions
{
    /// <summary>
    /// An object that makes a copy of itself
    /// </summary>
    /// <typeparam name="T">Type of the copy</typeparam>
    public interface ICloneable<out T>
    {
        /// <summary>
        /// Make a copy of this object
        /// </summary>
        T Clone();
    }
}

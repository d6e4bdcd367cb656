namespace DZURtLvC9ZHi0oIr2Dn
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Container for holding three text values.
    /// </summary>
    internal class TextTriple
    {
        /// <summary>
        /// First value
        /// </summary>
        internal string FirstText;
        /// <summary>
        /// Second value
        /// </summary>
        internal string SecondText;
        /// <summary>
        /// Third value
        /// </summary>
        internal string ThirdText;

        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        /// <param name="first">First value</param>
        /// <param name="second">Second value</param>
        /// <param name="third">Third value</param>
        internal TextTriple(string first, string second, string third)
        {
            // Values are stored exactly as passed, with no null or empty check. The fields stay
            // writable, so the triple only holds these values until other code reassigns them.
            this.FirstText = first;
            this.SecondText = second;
            this.ThirdText = third;
        }
    }
}

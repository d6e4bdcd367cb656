/*
 * Bundles three strings into one object; the constructor stores them in order, and they stay
 * writable afterward.
 */
namespace Data.ValueTriples
{
    internal class ValueTriple
    {
        internal string FirstValue;
        internal string SecondValue;
        internal string ThirdValue;

        internal ValueTriple(string first, string second, string third)
        {
            this.FirstValue = first;
            this.SecondValue = second;
            this.ThirdValue = third;
        }
    }
}

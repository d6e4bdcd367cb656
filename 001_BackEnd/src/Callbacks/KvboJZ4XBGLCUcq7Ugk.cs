/*
 * Delegate type for a function mapping one object to another.
 */
namespace Callbacks
{
	internal delegate object Transformer(object input);
}

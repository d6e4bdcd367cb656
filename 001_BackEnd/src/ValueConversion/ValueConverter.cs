namespace ValueConversion
{
	/// <summary>
	/// Converts one boxed value to another. Both input and result are untyped objects.
	/// </summary>
	internal delegate object ValueConverter(object input);
}

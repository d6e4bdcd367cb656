/*
 * Pairs a raw argument value with its type signature, both fixed at construction and exposed
 * read-only.
 */
namespace Reflection.Arguments
{
	[sn1Dl1oc2mmpFnc8FCf.MetadataAttribute]
	internal class AttributeArgument : Reflection.Values.TypedValue
	{
		private readonly object _value;

		private readonly Reflection.Signatures.TypeSignature _type;

		public AttributeArgument(object value, Reflection.Signatures.TypeSignature type)
		{
			_value = value;
			_type = type;
		}

		public object Value => _value;

		/// <summary>
		/// Satisfies the base type's abstract Type with the signature given to the constructor.
		/// </summary>
		public override Reflection.Signatures.TypeSignature Type => _type;
	}
}

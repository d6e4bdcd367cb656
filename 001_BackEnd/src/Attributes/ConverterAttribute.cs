using System;

namespace Attributes
{
	/**
	 * Indicates the JSON field encoding and decoding settings. 
	 *
	 */
	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Property |
	AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Parameter, AllowMultiple = false)]
	internal sealed class ConverterAttribute : Attribute
	{
		private readonly Type _converterType;

		/// <summary>
		/// Null when the single-argument constructor is used.
		/// </summary>
		private Object[] _converterParameters;

		/**
	     * Indicates the JSON field encoding and decoding Converter Type.
	     * 
	     */
		public Type ConverterType
		{
			get
			{
				return _converterType;
			}
		}
		/**
	     * Receives additional parameters to configure the JSON field's encoding and decoding Converter.
	     *
	     */
		public Object[] ConverterParameters
		{
			get
			{
				return _converterParameters;
			}
			private set
			{
				_converterParameters = value;
			}
		}

		/// <summary>
		/// The type is stored without a check that it really is a converter.
		/// </summary>
		public ConverterAttribute(Type converter)
		{
			if (converter == null)
			{
				// The exception names "converterType", not the actual parameter name "converter".
				throw new ArgumentNullException("converterType");
			}
			_converterType = converter;
		}

		/// <summary>
		/// If no extra arguments are given, params passes an empty array, not null.
		/// </summary>
		public ConverterAttribute(Type converter, params object[] converterParameters) : this(converter)
		{
			ConverterParameters = converterParameters;
		}
	}
}

/*
 * Extends an entity with four text accessors: label, category, identifier and summary.
 */
namespace Reflection.Descriptors
{
	internal interface IDescribed : Reflection.Common.IEntity
	{
		/// <summary>
		/// All four accessors carry SpecialName, marking their names as special to tools.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		string GetLabel();

		[System.Runtime.CompilerServices.SpecialName]
		string GetCategory();

		[System.Runtime.CompilerServices.SpecialName]
		string GetIdentifier();

		[System.Runtime.CompilerServices.SpecialName]
		string GetSummary();
	}
}

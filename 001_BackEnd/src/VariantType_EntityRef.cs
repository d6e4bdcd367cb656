/*
 * Shortname variant type that reports the type name "entityref" and the id "entr".
 */
using DataTypes;

class VariantType_EntityRef : DataItems.VariantType_Shortname
{
	public override string TypeName
	{	get
		{	return "entityref";
		}
	}

	public override string TypeId
	{	get
		{	return "entr";
		}
	}
}

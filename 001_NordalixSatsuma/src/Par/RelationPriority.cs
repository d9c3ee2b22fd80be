/*
 * Sources a relation may be resolved from, ordered Current first.
 */
namespace Nordalix.Satsuma.Par
{
	public enum RelationPriority
	{
		Current,
		File,
		Parid,
		InlineRelation
	}
}

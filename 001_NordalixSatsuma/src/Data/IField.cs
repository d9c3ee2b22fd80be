/*
 * Describes a table field: data type, resolved field type, label, size, nullability, owning table
 * and related field.
 */
using System;

namespace Nordalix.Satsuma.Data
{
	public interface IField : IItem
	{
		DataType DataType { get; }
		int Height { get; }
		string Id { get; }
		bool IsNullable { get; }
		FieldLabel Label { get; }
		int Length { get; }
		IField RelationField { get; }
		ITable Table { get; }
		FieldType Type { get; }
		int Width { get; }
	}
}

/*
 * Field data types with fixed numeric values, which Field.DataType casts from a stored integer.
 */
using System;

namespace Nordalix.Satsuma.Data
{
	public enum DataType
	{
		Integer = 3,
		Decimal = 5,
		Date = 7,
		Text = 8
	}
}

/*
 * Bit flags choosing which record identifier a lookup matches; Any sets all three.
 */
using System;

namespace Nordalix.Satsuma.Data
{
	[Flags]
	public enum LookupBy
	{
		Id = 1 << 0,
		Name = 1 << 1,
		DisplayName = 1 << 2,
		Any = Id | Name | DisplayName,
	}
}

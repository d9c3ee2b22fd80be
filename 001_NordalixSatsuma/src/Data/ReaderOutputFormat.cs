/*
 * Names two reader output shapes, XML or data table; marked obsolete.
 */
using System;

namespace Nordalix.Satsuma.Data
{
	[Obsolete("Ta bort?")]
	public enum ReaderOutputFormat
	{
		Xml,
		DataTable
	}
}

/*
 * Flags enum where Single is zero, meaning the Multi bit is absent.
 */
using System;

namespace Nordalix.Satsuma.Search
{
	[Flags]
	public enum SearchSelectMode
	{
		Single = 0,
		Multi = 2
	}
}

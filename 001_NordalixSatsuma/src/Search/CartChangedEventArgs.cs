/*
 * Carries the counterpart record whose cart membership changed and whether it was added or
 * removed; both values are fixed at construction.
 */
using System;
using Nordalix.Satsuma.Data;

namespace Nordalix.Satsuma.Search
{
	public class CartChangedEventArgs : EventArgs
	{
		private readonly BipXmlRecord _bipRecord;
		private readonly CartChange _change;

		public CartChangedEventArgs(BipXmlRecord bipRecord, CartChange change)
		{
			_bipRecord = bipRecord;
			_change = change;
		}

		public BipXmlRecord BipRecord
		{
			get { return _bipRecord; }
		}

		public CartChange Change
		{
			get { return _change; }
		}
	}
}

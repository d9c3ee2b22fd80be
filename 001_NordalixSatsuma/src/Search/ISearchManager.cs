using System;
using System.Windows.Controls;

namespace Nordalix.Satsuma.Search
{
	/// <summary>
	/// This interface should be used by the classes used to implement search
	/// box and search options.
	/// </summary>
	/// <remarks>
	/// Implementors of this interface should be used with search mode
	/// <see cref="SearchMode.Current"/> and should not support other modes.
	/// </remarks>
	public interface ISearchManager
	{
		/// <summary>
		/// Raised when the current search should be canceled and
		/// <see cref="Mode"/> should be returned <see cref="SearchMode.Any"/>.
		/// This should be invoked by the dispatcher.
		/// </summary>
		event EventHandler InvalidateSearch;

		/// <summary>
		/// Raised when a search should be invoked. This could be done either
		/// by the dispatcher or by the search manager.
		/// </summary>
		event EventHandler InvokeSearch;

		/// <summary>
		/// Raised when <see cref="IsSearchEnabled"/> is changed.  This should
		/// be invoked by the search manager.
		/// </summary>
		event EventHandler IsSearchEnabledChanged;

		string BipId
		{
			get;
		}

		/// <summary>
		/// Used by the dispatcher to determine if there are search options that
		/// can be presented to the user when making a search. If this property
		/// returns false, then the search dispatcher will never invoke
		/// <see cref="LayoutSearchOptionsGrid"/> or
		/// <see cref="RefreshSearchOptions"/>.
		/// </summary>
		bool IsSearchOptionsSupported
		{
			get;
		}

		/// <summary>
		/// The current search mode. Used to determine if it is currently
		/// possible to make a search. Should return
		/// <see cref="SearchMode.Current"/> if a search as currently enabled.
		/// </summary>
		SearchMode Mode
		{
			get;
		}

		void ApplyOptions();

		/// <summary>
		/// Returns true if searches are enabled.  Setting this property to a
		/// new value should raise <see cref="IsSearchEnabledChanged"/>.
		/// </summary>
		bool IsSearchEnabled
		{
			get;
		}

		/// <summary>
		/// Place the elements needed to enter the search words on the grid used
		/// to house the GUI. Do this independently of any other elements on the
		/// grid.
		/// </summary>
		void LayoutSearchBoxGrid(Grid grid);

		/// <summary>
		/// Place the elements needed to set the search options on the grid used
		/// to house the GUI. Do this independently of any other elements on the
		/// grid.
		/// </summary>
		void LayoutSearchOptionsGrid(Grid grid);

		/// <summary>
		/// Update search options. Should also throw
		/// <see cref="ISearchDispatcherException"/> if there is something wrong
		/// with the search dispatcher.
		/// </summary>
		void RefreshSearchOptions();

		void SetInitialFocus();

		/// <summary>
		/// Validate search options. This will be run when the "Hitta"-button is
		/// clicked.  If the user is do not allow a search to be made, then
		/// throw an exception.
		/// </summary>
		void ValidateOptions();
	}

	internal enum ParListItemMode {
		None,
		Search,
		Purchase,
	}
}

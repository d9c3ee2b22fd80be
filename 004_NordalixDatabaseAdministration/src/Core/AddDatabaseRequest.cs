using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// This class holds data for database creation.
	/// </summary>
	[DataContract]
	public class AddDatabaseRequest
	{
		[DataMember]
		internal LanguageCollection _languages;

		[DataMember]
		internal string _initialCatalog = string.Empty;

		[DataMember]
		internal string collation;

		[DataMember]
		internal string server;

		[DataMember]
		internal bool updateOnChangedRelations;

		internal AddDatabaseRequest(string server, LanguageCollection languages, string collation)
		{
			this.Server = server;
			this.Languages = languages;
			this.AllowLimeLogin = true;
			this.AllowWindowsLogin = true;
			this.AttachPassword = "";
			this.NewAttachPassword = "";
			this.OldAttachPassword = "";
			this.UpdateOnChangedRelations = true;
			this.SetCollation(collation);
		}

		/// <summary>
		/// Getsor Sets the admin password.
		/// </summary>
		/// <value>The admin password.</value>
		[DataMember]
		public string AdminPassword { get; set; }

		/// <summary>
		/// Gets or Sets a value indicating whether Lime authentication mode is allowed.
		/// </summary>
		/// <value>Lime login]; otherwise, <see langword="false" />.</value>
		[DataMember]
		public bool AllowLimeLogin { get; set; }

		/// <summary>
		/// Gets or Sets a value indicating whether windows authentication mode is allowed.
		/// </summary>
		/// <value>Windows Login]; otherwise, <see langword="false" />.</value>
		[DataMember]
		public bool AllowWindowsLogin { get; set; }

		/// <summary>
		/// Gets or Sets the collation.
		/// </summary>
		/// <value>The collation.</value>
		public string Collation
		{
			get
			{
				return this.collation;
			}

			set
			{
				this.collation = value;
			}
		}

		/// <summary>
		/// Gets or sets the data source.
		/// </summary>
		/// <value>The data source.</value>
		[DataMember]
		public string DataSource { get; set; }

		/// <summary>
		/// Gets or Sets the initial catalog (database).
		/// </summary>
		/// <value>The initial catalog.</value>
		public string InitialCatalog
		{
			get
			{
				string initialCatalog = this._initialCatalog;

				if (string.IsNullOrWhiteSpace(initialCatalog) &&
					(!string.IsNullOrWhiteSpace(this.Name)))
				{
					initialCatalog = this.Name;
					char[] characters = initialCatalog.ToCharArray();

					for (int index = 0; index < characters.Length; index++)
					{
						var character = characters[index];

						if (((character < 'a') || (character > 'z')) &&
							((character < 'A') || (character > 'Z')) &&
							((character < '0') || (character > '9')))
						{
							if (character == '\u00E5' ||
								character == '\u00C5' ||
								character == '\u00E4' ||
								character == '\u00C4')
							{
								characters[index] = 'a';
							}
							else if (character == '\u00F6' || character == '\u00D6')
							{
								characters[index] = 'O';
							}
							else if (character == '_' ||
									 character == '-' ||
									 character == ' ')
							{
								characters[index] = '_';
							}
							else
							{
								characters[index] = ' ';
							}
						}
					}

					initialCatalog = new string(characters).Replace(" ", "").ToLower();
				}

				return (initialCatalog ?? "").ToLower();
			}

			set
			{
				this._initialCatalog = value;
			}
		}


		/// <summary>
		/// Specifies if the database is a default database.
		/// </summary>
		[DataMember]
		public bool IsDefault { get; set; }

		/// <summary>
		/// Gets or Sets the db languages.
		/// </summary>
		/// <value>The db languages.</value>
		public LanguageCollection Languages
		{
			get
			{
				return this._languages;
			}

			private set
			{
				this._languages = value;
			}
		}

		/// <summary>
		/// Gets or Sets the name of the database.
		/// </summary>
		/// <value>The name of the database.</value>
		[DataMember]
		public string Name { get; set; }

		/// <summary>
		/// Gets or Sets the server.
		/// </summary>
		/// <value>The server.</value>
		public string Server
		{
			get
			{
				return this.server;
			}

			set
			{
				this.server = value;
			}
		}

		public bool UpdateOnChangedRelations
		{
			get
			{
				return this.updateOnChangedRelations;
			}

			set
			{
				this.updateOnChangedRelations = value;
			}
		}

		/// <summary>
		/// Sets the active languages.
		/// </summary>
		/// <param name="languages">The languages.</param>
		public void SetActiveLanguages(string[] languages)
		{
			this.Languages.ActiveLanguages =
				(from string s in languages
				 select this.Languages.Lookup(s) into l
				 where l != null
				 select l).ToArray();
		}

		/// <summary>
		/// Sets the collation based on the specified language.
		/// </summary>
		/// <param name="language">The language.</param>
		public void SetCollation(string language)
		{
			if (string.IsNullOrWhiteSpace(language))
			{
				throw new Exception("A collation language must be specified.");
			}

			if (this.Languages.Lookup(language) == null)
			{
				throw new ArgumentException(string.Format(
					"The specified collation language '{0}' is not supported.", language));
			}

			this.Collation = this.Languages.Lookup(language).Code;
		}

		/// <summary>
		/// Sets the default language.
		/// </summary>
		/// <param name="language">The language.</param>
		public void SetDefaultLanguage(string language)
		{
			this.Languages.DefaultLanguage =
				this.Languages.Lookup(language);
		}

		/// <summary>
		/// Specifies if the database will be attached and not created
		/// </summary>
		[DataMember]
		public bool Attach { get; set; }

		/// <summary>
		/// defines password of the db to be attached
		/// </summary>
		[DataMember]
		public string AttachPassword { get; set; }

		/// <summary>
		/// new password of the attached db
		/// </summary>
		[DataMember]
		public string NewAttachPassword { get; set; }

		/// <summary>
		/// old password of the attached db
		/// </summary>
		[DataMember]
		public string OldAttachPassword { get; set; }

		/// <summary>
		/// Specifies if the db password will be changed
		/// </summary>
		[DataMember]
		public bool IsModifyPasswordMode { get; set; }
	}
}

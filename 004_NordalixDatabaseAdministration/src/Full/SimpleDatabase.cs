using System;
using System.Collections.Generic;
using System.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Meta;
using Nordalix.Database.Administration.Core.Templates;
using Nordalix.Database.Administration.Simple;
using Nordalix.Database.Administration.Full.Interfaces;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
	/// Represents a database.
	/// </summary>
	public class SimpleDatabase
	{
		/// <summary>
		/// Merges the specified source.
		/// </summary>
		/// <param name="source">The source to merge.</param>
		/// <returns></returns>
		public SimpleItem Merge(SimpleItem source)
		{
			if (source == null)
				throw new ArgumentRequiredException("source");

			if (source is Simple.Category)
				return MergeCategory(source as Simple.Category);

			if (source is Simple.LocaleString)
				return MergeString(source as Simple.LocaleString);

			if (source is Simple.User)
				return MergeUser(source as Simple.User);

			if (source is Simple.Group)
				return MergeGroup(source as Simple.Group, true);

			if (source is Simple.Policy)
				return MergePolicy(source as Simple.Policy, true);

			if (source is Simple.Table)
				return MergeTable(source as Simple.Table);

			if (source is Simple.Field)
				return MergeField(source as Simple.Field);

			if (source is Simple.Relation)
				return MergeRelation(source as Simple.Relation);

			throw new Exception("The specified item cannot be merged.");
		}

		/// <summary>
		/// Merges the specified sources.
		/// </summary>
		/// <param name="sources">The sources to merge.</param>
		/// <returns></returns>
		public SimpleItem[] Merge(SimpleItem[] sources)
		{
			var container = new SimpleItemContainer();
			container.AddItems(sources);
			container = Merge(container);
			return container.ToArray();
		}
		
		/// <summary>
		/// Merges the specified container.
		/// </summary>
		/// <param name="container">The container to merge.</param>
		/// <returns></returns>
		public SimpleItemContainer Merge(SimpleItemContainer container)
		{
			if (container == null)
				throw new ArgumentRequiredException("container");

			if (container.IsEmpty)
				return container;

			MergeDeleted(container);
			var targets = new SimpleItemContainer();

			container.GetNewOrModifiedItems(typeof(Simple.Category), true).ForEach(c => targets.AddItem(MergeCategory(c as Simple.Category)));
			container.GetNewOrModifiedItems(typeof(Simple.LocaleString), true).ForEach(s => targets.AddItem(MergeString(s as Simple.LocaleString)));
			container.GetNewOrModifiedItems(typeof(Simple.User), true).ForEach(u => targets.AddItem(MergeUser(u as Simple.User)));

			var groups = container.GetNewOrModifiedItems(typeof(Simple.Group), true);
			groups.ForEach(g => targets.AddItem(MergeGroup(g as Simple.Group, false)));

			var policies = container.GetNewOrModifiedItems(typeof(Simple.Policy), true);
			policies.ForEach(p => targets.AddItem(MergePolicy(p as Simple.Policy, false)));

			groups.ForEach(g => targets.AddItem(MergeGroupMembers(g as Simple.Group)));
			policies.ForEach(p => targets.AddItem(MergePolicyMembers(p as Simple.Policy)));

			container.GetNewOrModifiedItems(typeof(Simple.Table), true).ForEach(t => targets.AddItem(MergeTable(t as Simple.Table)));
			container.GetNewOrModifiedItems(typeof(Simple.Field), true).ForEach(f => targets.AddItem(MergeField(f as Simple.Field)));
			container.GetNewOrModifiedItems(typeof(Simple.Relation), true).ForEach(r => targets.AddItem(MergeRelation(r as Simple.Relation)));

			return targets;
		}
		
		/// <summary>
		/// Merges the specified source.
		/// </summary>
		/// <param name="source">The source to merge.</param>
		/// <returns></returns>
		public Simple.Item Merge(Simple.Item source)
		{
			if (source == null)
				throw new ArgumentRequiredException("source");

			if (source is Simple.SynchronizationFilter)
				return MergeSynchronizationFilter(source as Simple.SynchronizationFilter);

			throw new Exception(string.Format("The specified {0} cannot be merged.", source.GetType().Name));
		}

		/// <summary>
		/// Merges the specified sources.
		/// </summary>
		/// <param name="sources">The sources to merge.</param>
		/// <returns></returns>
		public Simple.Item[] Merge(Simple.Item[] sources)
		{
			var items = new List<Simple.Item>();
			if (sources != null)
				sources.ToList().ForEach(i => items.Add(Merge(i)));
			return items.ToArray();
		}
		
		/// <summary>
		/// Merges and saves the specified source.
		/// </summary>
		/// <param name="source">The source to merge and save.</param>
		public void MergeAndSave(Simple.Item source)
		{
			Merge(source);
			Save();
		}

		/// <summary>
		/// Merges and saves the specified source.
		/// </summary>
		/// <param name="source">The source to merge and save.</param>
		public void MergeAndSave(SimpleItem source)
		{
			Merge(source);
			Save();
		}

		/// <summary>
		/// Merges and saves the specified sources.
		/// </summary>
		/// <param name="sources">The sources to merge and save.</param>
		public void MergeAndSave(SimpleItem[] sources)
		{
			Merge(sources);
			Save();
		}

		/// <summary>
		/// Merges and saves the specified container.
		/// </summary>
		/// <param name="container">The container to merge and save.</param>
		public void MergeAndSave(SimpleItemContainer container)
		{
			Merge(container);
			Save();
		}
		
		/// <summary>
		/// Merges the items in the specified container that have been marked as deleted.
		/// </summary>
		/// <param name="container">The container whose deleted items to merge.</param>
		public void MergeDeleted(SimpleItemContainer container)
		{
			if (container == null || container.IsEmpty)
				return;

			container.GetDeletedItems(typeof(Simple.LocaleString), true).ForEach(s => MergeString(s as Simple.LocaleString));
			container.GetDeletedItems(typeof(Simple.Category), true).ForEach(c => MergeCategory(c as Simple.Category));
			
			container.GetDeletedItems(typeof(Simple.Policy), true).ForEach(p => MergePolicy(p as Simple.Policy, false));
			container.GetDeletedItems(typeof(Simple.Group), true).ForEach(g => MergeGroup(g as Simple.Group, false));
			container.GetDeletedItems(typeof(Simple.User), true).ForEach(u => MergeUser(u as Simple.User));

			container.GetDeletedItems(typeof(Simple.Relation), true).ForEach(r => MergeRelation(r as Simple.Relation));
			container.GetDeletedItems(typeof(Simple.Field), true).ForEach(f => MergeField(f as Simple.Field));
			container.GetDeletedItems(typeof(Simple.Table), true).ForEach(t => MergeTable(t as Simple.Table));
		}
		
		internal SimpleItem MergeCategory(Simple.Category source)
		{
			Category advanced = null;
			SimpleItemCollection<Simple.LocaleString> strings;

			switch (source.State)
			{
				case ItemState.Deleted:
					Database.Categories.Delete(source.Id);
					break;

				case ItemState.Modified:
					advanced = Database.Categories.Lookup(source.Id);
					if (advanced == null)
						throw new ItemDoesNotExistException("category", source.Id);
					advanced.Merge(source);
					break;

				case ItemState.New:
					advanced = Database.Categories.Lookup(source.Id);
					if (advanced == null)
					{
						advanced = Database.Categories.Add(source);
						strings = GetStringsFromCache(source.Id);
						foreach (Simple.LocaleString item in strings)
						{
							advanced.LocaleStrings.Add(item);
							RemoveStringFromCache(item);
						}
						RemoveCategoryFromCache(source);
					}
					else
					{
						advanced.Merge(source);
					}
					break;

				case ItemState.Undefined:
					return source;
			}
			return advanced == null ? null : advanced.ToSimple();
		}

        private SimpleItem MergeField(Simple.Field source)
        {
	        Field advanced = null;
	        var table = Database.Tables.Lookup(source.Table);
	        if (table == null)
		        throw new ItemDoesNotExistException("table", source.Table);

            switch (source.State)
            {
                case ItemState.Deleted:
                    table.Fields.Delete(source.Id);
                    break;

                case ItemState.Modified:
                    advanced = table.Fields.Lookup(source.Id);
                    if (advanced == null)
                        throw new ItemDoesNotExistException("field", source.Id);
                    advanced.Merge(source);
                    break;

                case ItemState.New:
                    advanced = table.Fields.Lookup(source.Id);
                    if (advanced == null)
                    {
                        advanced = table.Fields.Add(source);
                        RemoveFieldFromCache(source);
                    }
                    else
                    {
                        advanced.Merge(source);
                    }
                    break;

                case ItemState.Undefined:
                    return source;
            }
            return advanced == null ? null : advanced.ToSimple();
        }

        private SimpleItem MergeGroup(Simple.Group source, bool mergeMembers)
        {
	        Group advanced = null;
	        switch(source.State)
            {
                case ItemState.Deleted:
                    Database.Groups.Delete(source.Id);
                    break;

                case ItemState.Modified:
                    advanced = Database.Groups.Lookup(source.Id);
                    if (advanced == null)
                        throw new ItemDoesNotExistException("group", source.Id);
	                
	                if (mergeMembers)
		                advanced.Merge(source);
	                else
		                advanced.MergeGroup(source);
                    break;

                case ItemState.New:
                    advanced = Database.Groups.Lookup(source.Id);
                    if (advanced == null)
                    {
                        advanced = Database.Groups.Add(source, mergeMembers);
                        RemoveGroupFromCache(source);
                    }
                    else
                    {
                        advanced.Merge(source);
                    }
                    break;

				case ItemState.Undefined:
					if (mergeMembers)
						return MergeGroupMembers(source);
					return source;
            }
            return advanced == null ? null : advanced.ToSimple();
        }

        private SimpleItem MergeGroupMembers(Simple.Group source)
        {
	        if(source == null)
		        throw new ArgumentRequiredException("source");

	        Group advanced = null;
		        if (source.State != ItemState.Deleted)
		        {
					advanced = Database.Groups.Lookup(source.Id);
					if (advanced == null)
						throw new ItemDoesNotExistException("group", source.Id);

					advanced.MergeMembers(source);
		        }	
            return advanced == null ? null : advanced.ToSimple();
        }

        private SimpleItem MergePolicy(Simple.Policy source, bool mergeMembers)
        {
	        Policy advanced = null;
	        switch (source.State)
            {
                case ItemState.Deleted:
                    Database.Policies.Delete(source.Id);
                    break;

                case ItemState.Modified:
					advanced = Database.Policies.Lookup(source.Id);
                    if (advanced == null)
                        throw new ItemDoesNotExistException("policy", source.Id);

	                if(mergeMembers)
                        advanced.Merge(source);
	                else
						advanced.MergePolicy(source);
                    break;

                case ItemState.New:
                    advanced = Database.Policies.Lookup(source.Id);
                    if (advanced == null)
                    {
                        advanced = Database.Policies.Add(source, mergeMembers);
                        RemovePolicyFromCache(source);
                    }
                    else
                    {
                        advanced.Merge(source);
                    }
                    break;


				case ItemState.Undefined:
					if (mergeMembers)
						return MergePolicyMembers(source);
					return source;
            }
            return advanced == null ? null : advanced.ToSimple();
	    }

        private SimpleItem MergePolicyMembers(Simple.Policy source)
        {
	        if(source == null)
		        throw new ArgumentRequiredException("source");

	        Policy advanced = null;
		        if (source.State != ItemState.Deleted)
		        {
					advanced = Database.Policies.Lookup(source.Id);
					if (advanced == null)
						throw new ItemDoesNotExistException("policy", source.Id);

					advanced.MergeMembers(source);
		        }	
            return advanced == null ? null : advanced.ToSimple();
        }

        private SimpleItem MergeRelation(Simple.Relation source)
        {
	        Relation advanced = null;
	        switch (source.State)
            {
                case ItemState.Deleted:
                    Database.Relations.Delete(source.Id);
                    break;

                case ItemState.Modified:
                    advanced = Database.Relations.Lookup(source.Id);
                    if (advanced == null)
                        throw new ItemDoesNotExistException("relation", source.Id);
                    advanced.Merge(source);
                    break;

                case ItemState.New:
                    advanced = Database.Relations.Lookup(source.Id);
                    if (advanced == null)
                    {
                        advanced = Database.Relations.Add(source);
                        RemoveRelationFromCache(source);
                    }
                    else
                    {
                        advanced.Merge(source);
                    }
                    break;

                case ItemState.Undefined:
                    return source;
            }

            return advanced == null ? null : advanced.ToSimple();
        }

        private SimpleItem MergeString(Simple.LocaleString source)
        {
            if (source.State == ItemState.Undefined)
                return source;

            LocaleString advanced = null;
            int categoryId = source.CategoryId;
            Category category = Database.Categories.Lookup(categoryId);
            if (category == null && categoryId < 0)
            {
                // if the category is not found and it is just marked
                // as a new category (from the cache) we will merge it
                Simple.Category newCategory = TryGetCategoryFromCache(categoryId);
                if (newCategory != null)
                {
                    MergeCategory(newCategory);
                    category = Database.Categories.Lookup(categoryId);
                }
                else
                {
                    category = Database.Categories.Add(categoryId);
                }
            }
            
            if (category == null)
                throw new ItemDoesNotExistException("category", source.CategoryId);

            switch (source.State)
            {
                case ItemState.Deleted:
                    category.LocaleStrings.Delete(source.Id);
                    break;

                case ItemState.Modified:
                    advanced = category.LocaleStrings.Lookup(source.Id);
                    if (advanced == null)
                        throw new ItemDoesNotExistException("string", source.Id);
                    advanced.Merge(source);
                    break;

                case ItemState.New:
                    advanced = category.LocaleStrings.Lookup(source.Id);
                    if (advanced == null)
                    {
                        advanced = category.LocaleStrings.Add(source);
                        RemoveStringFromCache(source);
                    }
                    else
                    {
                        advanced.Merge(source);
                    }
                    break;
            }
            return advanced == null ? null : advanced.ToSimple();
        }

        /// <summary>
        /// Merges the specified item.
        /// </summary>
        /// <param name="source">The item to merge.</param>
		public Simple.SynchronizationFilter MergeSynchronizationFilter(Simple.SynchronizationFilter source)
        {
	        SynchronizationFilter advanced = null;
	        if (source.State == ItemState.Undefined && source.IsAutoCorrected)
	        {
		        // need to mark filter as modified
		        // as autocorrection wont mark filters as modified
		        source.State = ItemState.Modified; 
	        }

	        switch (source.State)
            {
                case ItemState.Deleted:
                    Database.SynchronizationFilters.Delete(source.Id);
                    break;

                case ItemState.Modified:
                    advanced = Database.SynchronizationFilters.Lookup(source.Id);
                    if (advanced == null)
                        throw new ItemDoesNotExistException("synchronization filter", source.Id);
                    advanced.Merge(source);
                    break;

                case ItemState.New:
                    advanced = Database.SynchronizationFilters.Lookup(source.Id);
                    if (advanced == null)
                        advanced = Database.SynchronizationFilters.Add(source);
                    else
                        advanced.Merge(source);
                    break;

                case ItemState.Undefined:
                    return source;
            }
            return advanced == null ? null : advanced.ToSimple();
        }

		private SimpleItem MergeTable(Simple.Table source)
        {
	        Table advanced = null;
	        switch (source.State)
            {
                case ItemState.Deleted:
                    Database.Tables.Delete(source.Id);
                    break;

                case ItemState.Modified:
                    advanced = Database.Tables.Lookup(source.Id);
                    if (advanced == null)
                        throw new ItemDoesNotExistException("table", source.Id);
                    advanced.Merge(source);
                    break;

                case ItemState.New:
                    advanced = Database.Tables.Lookup(source.Id);
                    if (advanced == null)
                    {
                        advanced = Database.Tables.Add(source);
                        RemoveTableFromCache(source);
                    }
                    else
                    {
                        advanced.Merge(source);
                    }
                    break;

                case ItemState.Undefined:
                    return source;
            }
            return advanced == null ? null : advanced.ToSimple();
        }

        private SimpleItem MergeUser(Simple.User source)
        {
	        User advanced = null;
	        switch (source.State)
            {
                case ItemState.Deleted:
                    Database.Users.Delete(source.Id);
                    break;

                case ItemState.Modified:
                    advanced = Database.Users.Lookup(source.Id);
                    if (advanced == null)
                        throw new ItemDoesNotExistException("user", source.Id);
                    advanced.Merge(source);
                    break;

                case ItemState.New:
                    advanced = Database.Users.Lookup(source.Id);
                    if (advanced == null)
                    {
                        advanced = Database.Users.Add(source);
                        RemoveUserFromCache(source);
                    }
                    else
                    {
                        advanced.Merge(source);
                    }
                    break;

                case ItemState.Undefined:
                    return source;
            }
            return advanced == null ? null : advanced.ToSimple();
        }

        private void AddItemAttributedToCache(AttributedItem item)
        {
	        if(item != null && item.Id < 0)
	        {
		        foreach (Core.Attribute attr in item)
		        {
			        if (attr.Metadata.IsCategory)
				        AddNewCategoryToCache(attr._value as Category);
			        else if (attr.Metadata.IsLocaleString)
				        AddNewStringToCache(attr._value as LocaleString);
			        else if (attr.Metadata.IsPolicy)
				        AddNewPolicyToCache(attr._value as Policy);
			        else if (attr.Metadata.IsUser)
				        AddNewUserToCache(attr._value as User);
		        }
	        }
        }

        private Simple.Category AddNewCategoryToCache(Category category)
        {
            Simple.Category newCategory = AddNewItemToCache(category) as Simple.Category;
            if (newCategory != null)
            {
                foreach (LocaleString item in category.LocaleStrings)
                {
                    AddNewStringToCache(item);
                }
            }
            return newCategory;
        }

        private Simple.Field AddNewFieldToCache(Field field)
        {
            return AddNewItemToCache(field) as Simple.Field;
        }

        private Simple.Group AddNewGroupToCache(Group group)
        {
            return AddNewItemToCache(group) as Simple.Group;
        }

        private SimpleItem AddNewItemToCache(AttributedItem item)
        {
            SimpleItem newItem = null;
            if (item != null && item.Id < 0)
            {
                if (!_newItemsCache.Contains((SimpleItem)item))
                {
                    var converter = item as ISimpleConverter;
                    if (converter != null)
                    {
                        newItem = converter.ToSimple();
                        _newItemsCache.Add(newItem);
                        AddItemAttributedToCache(item);
                    }
                }
            }

            return newItem;
        }

        private Simple.Policy AddNewPolicyToCache(Policy policy)
        {
            return AddNewItemToCache(policy) as Simple.Policy;
        }

        private Simple.Relation AddNewRelationToCache(Relation relation)
        {
            Simple.Relation newRelation = AddNewItemToCache(relation) as Simple.Relation;
            if (newRelation != null)
            {
                AddNewFieldToCache(relation.Field1);
                AddNewFieldToCache(relation.Field2);
            }
            return newRelation;
        }

        private Simple.LocaleString AddNewStringToCache(LocaleString localeString)
        {
            return AddNewItemToCache(localeString) as Simple.LocaleString;
        }

        private Simple.Table AddNewTableToCache(Table table)
        {
            Simple.Table newTable = AddNewItemToCache(table) as Simple.Table;
            if (newTable != null)
            {
                foreach (Field field in table.Fields)
                {
                    AddNewFieldToCache(field);
                }
            }
            return newTable;
        }

        private Simple.User AddNewUserToCache(User user)
        {
            return AddNewItemToCache(user) as Simple.User;
        }

        private Simple.Category GetCategoryFromCache(int idcategory)
        {
            Simple.Category category = null;

            if (idcategory < 0)
            {
                category = _newItemsCache
                    .Where(i => i is Simple.Category)
                    .FirstOrDefault(i => i.Id == idcategory) as Simple.Category;
            }

            VerifyItem(category, "category", idcategory);
            return category;
        }

        private Simple.Field GetFieldFromCache(int idfield)
        {
            Simple.Field field = null;

            if (idfield < 0)
            {
                field = _newItemsCache
                    .Where(i => i is Simple.Field)
                    .FirstOrDefault(i => i.Id == idfield) as Simple.Field;
            }

            VerifyItem(field, "field", idfield);
            return field;
        }

        private SimpleItemCollection<Simple.Field> GetFieldsFromCache(object tableKey)
        {
            Simple.Table table = null;
            if (tableKey is int)
            {
                int idtable = (int)tableKey;
                if (idtable < 0)
                {
                    table = _newItemsCache
                        .Where(i => i is Simple.Table)
                        .FirstOrDefault(i => i.Id == idtable) as Simple.Table;
                }
            }
            else if (tableKey is string)
            {
                string name = tableKey.ToString();
                table = _newItemsCache
                    .Where(i => i is Simple.Table)
                    .Select(i => i as Simple.Table)
                    .FirstOrDefault(i => string.Compare(i.Name, name, true) == 0);
            }

            VerifyItem(table, "table", tableKey);

            return new SimpleItemCollection<Simple.Field>(
                    _newItemsCache
                    .Where(i => i is Simple.Field)
                    .Select(i => i as Simple.Field)
                    .Where(i => i.Table == table.Id)
                    .ToArray()
                );
        }

        private Simple.Group GetGroupFromCache(object key)
        {
            Simple.Group group = null;

            if (key is int)
            {
                int idgroup = (int)key;
                if (idgroup < 0)
                {
                    group = _newItemsCache
                        .Where(i => i is Simple.Group)
                        .FirstOrDefault(i => i.Id == idgroup) as Simple.Group;
                }
            }
            else if (key is string)
            {
                string name = key.ToString();
                group = _newItemsCache
                    .Where(i => i is Simple.Group)
                    .Select(i => i as Simple.Group)
                    .FirstOrDefault(i => string.Compare(i.Name, name, true) == 0);
            }

            VerifyItem(group, "group", key);
            return group;
        }

        private Simple.Policy GetPolicyFromCache(object key)
        {
            Simple.Policy policy = null;

            if (key is int)
            {
                int idpolicy = (int)key;
                if (idpolicy < 0)
                {
                    policy = _newItemsCache
                        .Where(i => i is Simple.Policy)
                        .FirstOrDefault(i => i.Id == idpolicy) as Simple.Policy;
                }
            }
            else if (key is string)
            {
                string name = key.ToString();
                policy = _newItemsCache
                    .Where(i => i is Simple.Policy)
                    .Select(i => i as Simple.Policy)
                    .FirstOrDefault(i => string.Compare(i.Name, name, true) == 0);
            }

            VerifyItem(policy, "policy", key);
            return policy;
        }

        private Simple.LocaleString GetStringFromCache(int idstring)
        {
            Simple.LocaleString localeString = null;

            if (idstring < 0)
            {
                localeString = _newItemsCache
                    .Where(i => i is Simple.LocaleString)
                    .FirstOrDefault(i => i.Id == idstring) as Simple.LocaleString;
            }

            VerifyItem(localeString, "string", idstring);
            return localeString;
        }

        private SimpleItemCollection<Simple.LocaleString> GetStringsFromCache(int idcategory)
        {
            Simple.Category category = null;
            if (idcategory < 0)
            {
                category = _newItemsCache
                    .Where(i => i is Simple.Category)
                    .FirstOrDefault(i => i.Id == idcategory) as Simple.Category;
            }

            VerifyItem(category, "category", idcategory);

            return new SimpleItemCollection<Simple.LocaleString>
            (
                    _newItemsCache
                    .Where(i => i is Simple.LocaleString)
                    .Select(i => i as Simple.LocaleString)
                    .Where(i => i.CategoryId == idcategory)
                    .ToArray()
            );
        }

        private Simple.Table GetTableFromCache(object key)
        {
            Simple.Table table = null;
            if (key is int)
            {
                int idtable = (int)key;
                if (idtable < 0)
                {
                    table = _newItemsCache
                        .Where(i => i is Simple.Table)
                        .FirstOrDefault(i => i.Id == idtable) as Simple.Table;
                }
            }
            else if (key is string)
            {
                string name = key.ToString();
                table = _newItemsCache
                    .Where(i => i is Simple.Table)
                    .Select(i => i as Simple.Table)
                    .FirstOrDefault(i => string.Compare(i.Name, name, true) == 0);
            }

            VerifyItem(table, "table", key);
            return table;
        }

        private Simple.User GetUserFromCache(object key)
        {
            Simple.User user = null;

            if (key is int)
            {
                int iduser = (int)key;
                if (iduser < 0)
                {
                    user = _newItemsCache
                        .Where(i => i is Simple.User)
                        .FirstOrDefault(i => i.Id == iduser) as Simple.User;
                }
            }
            else if (key is string)
            {
                string username = key.ToString();
                user = _newItemsCache
                    .Where(i => i is Simple.User)
                    .Select(i => i as Simple.User)
                    .FirstOrDefault(i => string.Compare(i.Username, username, true) == 0);
            }

            VerifyItem(user, "user", key);
            return user;
        }

        private void RemoveItemAttributesFromCache(Simple.AttributedItem item)
        {
	        if(item != null && item.Id < 0)
	        {
		        foreach (Core.Attribute field in item)
		        {
			        if (field.Metadata.IsCategory)
				        RemoveCategoryFromCache(field._value as Simple.Category);
			        else if (field.Metadata.IsLocaleString)
				        RemoveStringFromCache(field._value as Simple.LocaleString);
			        else if (field.Metadata.IsPolicy)
				        RemovePolicyFromCache(field._value as Simple.Policy);
			        else if (field.Metadata.IsUser)
				        RemoveUserFromCache(field._value as Simple.User);
		        }
	        }
        }

        private void RemoveCategoryFromCache(Simple.Category category)
        {
            var simpleCategory = RemoveItemFromCache(category);
            if (simpleCategory != null)
            {
                _newItemsCache
                    .Where(i => i is Simple.LocaleString)
                    .Select(i => i as Simple.LocaleString)
                    .Where(i => i.CategoryId == simpleCategory.Id)
                    .ToList()
                    .ForEach(i => _newItemsCache.Remove(i));
            }
        }

        private void RemoveFieldFromCache(Simple.Field field)
        {
            RemoveItemFromCache(field);
        }

        private void RemoveGroupFromCache(Simple.Group group)
        {
            RemoveItemFromCache(group);
        }

        private SimpleItem RemoveItemFromCache(Simple.AttributedItem item)
        {
            SimpleItem removedItem = null;
            if (item != null && item.Id < 0)
            {
                removedItem = _newItemsCache.Where(i => i.GetType().Equals(item.GetType())).FirstOrDefault(i => i.Id == item.Id);
                if (removedItem != null)
                {
                    _newItemsCache.Remove(removedItem);
                    RemoveItemAttributesFromCache(item);
                }
            }
            return removedItem;
        }

        private void RemovePolicyFromCache(Simple.Policy policy)
        {
            RemoveItemFromCache(policy);
        }

        private void RemoveRelationFromCache(Simple.Relation relation)
        {
            SimpleItem relationSimple = RemoveItemFromCache(relation);
            if (relationSimple != null)
            {
                RemoveFieldFromCache(relation.Field1);
                RemoveFieldFromCache(relation.Field2);
            }
        }

        private void RemoveStringFromCache(Simple.LocaleString localeString)
        {
            RemoveItemFromCache(localeString);
        }

        private void RemoveTableFromCache(Simple.Table table)
        {
            var simpleTable = RemoveItemFromCache(table);
            if (simpleTable != null)
            {
                _newItemsCache
                    .Where(i => i is Simple.Field)
                    .Select(i => i as Simple.Field)
                    .Where(i => i.Table == simpleTable.Id)
                    .ToList()
                    .ForEach(i => _newItemsCache.Remove(i));
            }
        }

        private void RemoveUserFromCache(Simple.User user)
        {
            RemoveItemFromCache(user);
        }

        internal Simple.Category TryGetCategoryFromCache(int idcategory)
        {
            Simple.Category category = null;
            try
            {
                category = GetCategoryFromCache(idcategory);
            }
            catch (Exception ex)
            {
                if (ex is ItemDoesNotExistException)
                {
                    // eat it! category does not exist
                }
                else
                {
                    throw;
                }
            }
            return category;
        }

        /// <summary>
        /// The new items cache.
        /// </summary>
        public List<SimpleItem> _newItemsCache = new List<SimpleItem>();

    	/// <summary>
    	/// Initializes a new instance of the <see cref="SimpleDatabase"/> class.
    	/// </summary>
    	/// <param name="database">The database this instance wraps.</param>
    	public SimpleDatabase(Database database)
    	{
    		if (database == null)
    			throw new ArgumentRequiredException("database");

    		Database = database;
    	}

		/// <summary>
		/// Gets the wrapped database.
		/// </summary>
    	private Database Database { get; set; }

    	/// <summary>
		/// The ActiveDirectory for this database.
		/// </summary>
		public ActiveDirectory ActiveDirectory
        {
			get { return Database.ActiveDirectory; }
        }

		/// <summary>
		/// Gets the active languages.
		/// </summary>
		public Language[] ActiveLanguages
		{
			get { return Database.Languages.ActiveLanguages; }
		}

		/// <summary>
		/// Gets the default language.
		/// </summary>
		public Language DefaultLanguage
		{
			get { return Languages.DefaultLanguage; }
		}

		/// <summary>
		/// Gets all the field types.
		/// </summary>
		public FieldTypeCollection FieldTypes
		{
			get { return Database.FieldTypes; }
		}

		/// <summary>
		/// Gets all the file types.
		/// </summary>
		public FileTypeCollection FileTypes
		{
			get { return Database.FileTypes; }
		}

		/// <summary>
		/// The Groups of this Database.
		/// </summary>
		public SimpleItemCollection<Simple.Group> Groups
		{
			get { return Database.Groups.ToSimple(); }
		}

		/// <summary>
		/// Gets all the languages.
		/// </summary>
		public LanguageCollection Languages
		{
			get { return Database.Languages; }
		}

		/// <summary>
		/// The <see cref="Policies"/> for this <see cref="Database"/>.
		/// </summary>
		public SimpleItemCollection<Simple.Policy> Policies
		{
            get { return Database.Policies.ToSimple(); }
		}

		/// <summary>
		/// Gets the names of all the synchronization filters.
		/// </summary>
		public string[] SynchronizationFilterNames
		{
			get
			{
				var names = new List<string>();
				foreach (SynchronizationFilter filter in Database.SynchronizationFilters)
				{
					names.Add(filter.Name);
				}
				return names.ToArray();
			}
		}


		/// <summary>
		/// Gets the tables.
		/// </summary>
		public SimpleItemCollection<Simple.Table> Tables
        {
			get { return Database.Tables.ToSimple(); }
        }

		/// <summary>
		/// Gets the users.
		/// </summary>
		public SimpleItemCollection<Simple.User> Users
		{
			get { return Database.Users.ToSimple(); }
		}

		/// <summary>
		/// Gets the Windows group that is used to add new users.
		/// </summary>
		public WindowsGroup WindowsGroup
		{
			get { return Database.WindowsGroup; }
		}
		
		/// <summary>
		/// Checks whether a category with the specified key exists.
		/// </summary>
		/// <param name="key">The key to check for (either name or id).</param>
		/// <returns>
		///   <c>true</c> if the category exists; otherwise <c>false</c>.
		/// </returns>
		public bool ContainsCategory(object key)
		{
			return (Database.Categories.Lookup(key) != null);
		}

		/// <summary>
		/// Checks whether a field with the specified key exists.
		/// </summary>
		/// <param name="tableKey">The key for the table to check for (either name or id).</param>
		/// <param name="fieldKey">The key for the field to check for (either name or id).</param>
		/// <returns>
		///   <c>true</c> if the field exists; otherwise <c>false</c>.
		/// </returns>
		public bool ContainsField(object tableKey, object fieldKey)
		{
			var table = Database.Tables.Lookup(tableKey);
			return (table == null) ? false : (table.Fields.Lookup(fieldKey) != null);
		}

		/// <summary>
		/// Checks whether a group with the specified key exists.
		/// </summary>
		/// <param name="key">The key to check for (either name or id).</param>
		/// <returns>
		///   <c>true</c> if the group exists; otherwise <c>false</c>.
		/// </returns>
		public bool ContainsGroup(object key)
		{
			return (Database.Groups.Lookup(key) != null);
		}

		/// <summary>
		/// Checks whether a policy with the specified key exists.
		/// </summary>
		/// <param name="key">The key to check for (either name or id).</param>
		/// <returns>
		///   <c>true</c> if the policy exists; otherwise <c>false</c>.
		/// </returns>
		public bool ContainsPolicy(object key)
		{
			return (Database.Policies.Lookup(key) != null);
		}

		/// <summary>
		/// Checks whether a synchronization filter with the specified key exists.
		/// </summary>
		/// <param name="key">The key to check for (either name or id).</param>
		/// <returns>
		///   <c>true</c> if the field exists; otherwise <c>false</c>.
		/// </returns>
		public bool ContainsSynchronizationFilter(object key)
		{
			return (Database.SynchronizationFilters.Lookup(key) != null);
		}

		/// <summary>
		/// Checks whether a table with the specified key exists.
		/// </summary>
		/// <param name="key">The key to check for (either name or id).</param>
		/// <returns>
		///   <c>true</c> if the table exists; otherwise <c>false</c>.
		/// </returns>
		public bool ContainsTable(object key)
		{
			return (Database.Tables.Lookup(key) != null);
		}
		
		/// <summary>
		/// Checks whether a user with the specified key exists.
		/// </summary>
		/// <param name="key">The key to check for (either name or id).</param>
		/// <returns>
		///   <c>true</c> if the user exists; otherwise <c>false</c>.
		/// </returns>
		public bool ContainsUser(object key)
		{
			return (Database.Users.Lookup(key) != null);
		}

		/// <summary>
		/// Deletes the category with the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		public void DeleteCategory(object key)
		{
			Database.Categories.Delete(key);
		}
		
		/// <summary>
		/// Deletes the specified field.
		/// </summary>
		/// <param name="field">The field.</param>
		public void DeleteField(Simple.Field field)
		{
			if (field != null)
			{
				Table table = Database.Tables.Lookup(field.Table);
				if (table != null)
				{
					table.Fields.Delete(field.Id);
				}
			}
		}

		/// <summary>
		/// Deletes the field with the specified table and field keys.
		/// </summary>
		/// <param name="tableKey">The table key.</param>
		/// <param name="fieldKey">The field key.</param>
		public void DeleteField(object tableKey, object fieldKey)
		{
			var table = Database.Tables.Lookup(tableKey);
			if (table != null)
				table.Fields.Delete(fieldKey);
		}
		
		/// <summary>
		/// Deletes the field with the specified id.
		/// </summary>
		/// <param name="idfield">The id of the field.</param>
		public void DeleteField(int idfield)
		{
			Field field = Database.Tables.LookupField(idfield);
			if (field != null)
			{
				field.Table.Fields.Delete(idfield);
			}
		}

		/// <summary>
		/// Deletes the group with the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		public void DeleteGroup(object key)
		{
			Database.Groups.Delete(key);
		}

		/// <summary>
		/// Deletes the policy with the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		public void DeletePolicy(object key)
		{
			Database.Policies.Delete(key);
		}

		/// <summary>
		/// Deletes the specified localstring.
		/// </summary>
		/// <param name="localeString">The localstring.</param>
		public void DeleteString(Simple.LocaleString localeString)
		{
			if (localeString != null)
			{
				Category category = Database.Categories.Lookup(localeString.CategoryId);
				if (category != null)
				{
					category.LocaleStrings.Delete(localeString.Id);
				}
			}
		}

		/// <summary>
		/// Deletes the specified filter.
		/// </summary>
		/// <param name="filter">The filter to delete.</param>
		public void DeleteSynchronizationFilter(Simple.SynchronizationFilter filter)
		{
			Database.SynchronizationFilters.Delete(filter.Id);
		}

		/// <summary>
		/// Deletes the table with the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		public void DeleteTable(object key)
		{
			Database.Tables.Delete(key);
		}

		/// <summary>
		/// Deletes the user with the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		public void DeleteUser(object key)
		{
			Database.Users.Delete(key);
		}

		/// <summary>
		/// Gets the category with the specified id.
		/// </summary>
		/// <param name="idcategory">The id of the category.</param>
		/// <returns></returns>
		public Simple.Category GetCategory(int idcategory)
		{
			var category = Database.Categories.Lookup(idcategory);
			if (category != null)
				return category.ToSimple() as Simple.Category;

			return GetCategoryFromCache(idcategory);
		}

		/// <summary>
		/// Gets the field with the specified id.
		/// </summary>
		/// <param name="idfield">The id of the field.</param>
		/// <returns></returns>
		public Simple.Field GetField(int idfield)
		{
			var field = Database.Tables.LookupField(idfield);
			if (field != null)
				return field.ToSimple() as Simple.Field;

			return GetFieldFromCache(idfield);
		}

		/// <summary>
		/// Gets the field with the specified table and field element keys.
		/// </summary>
		/// <param name="tableKey">The key for the table element (either name or id).</param>
		/// <param name="fieldKey">The key for the field element (either name or id).</param>
		/// <returns></returns>
		public Simple.Field GetField(object tableKey, object fieldKey)
		{
			VerifyArgument(tableKey, "tableKey");
			VerifyArgument(fieldKey, "fieldKey");

			var table = Database.Tables.Lookup(tableKey);
			VerifyItem(table, "table", tableKey);

			var field = table.Fields.Lookup(fieldKey);
			VerifyItem(field, "field", fieldKey);

			return field.ToSimple() as Simple.Field;
		}

		/// <summary>
		/// Gets the fields of the table with the specified id.
		/// </summary>
		/// <param name="idtable">The id of the table.</param>
		/// <returns></returns>
		public SimpleItemCollection<Simple.Field> GetFields(int idtable)
		{
			return GetFields(idtable as object);
		}

		/// <summary>
		/// Gets the fields of the table with the specified name.
		/// </summary>
		/// <param name="name">The name of the table.</param>
		/// <returns></returns>
		public SimpleItemCollection<Simple.Field> GetFields(string name)
		{
			return GetFields(name as object);
		}

		private SimpleItemCollection<Simple.Field> GetFields(object tableKey)
		{
			var table = Database.Tables.Lookup(tableKey);
			if (table != null)
				return table.Fields.ToSimple();

			return GetFieldsFromCache(tableKey);
		}

		/// <summary>
		/// Gets the fields from the specified category
		/// </summary>
		/// <param name="category">The category</param>
		/// <returns></returns>
		public SimpleItemCollection<Simple.Field> GetFieldsFromCategory(Simple.Category category)
		{
			VerifyArgument(category, "category");
			var condition = new AttributeCondition("idcategory", category.Id.ToString());
			return new SimpleItemCollection<Simple.Field>
				(
					Database.Tables.Fields
						.Where(f => f.Matches(condition))
						.Select(f => f.ToSimple() as Simple.Field)
						.ToArray()
				);
		}
		/// <summary>
		/// Gets the template representation of the field template with a specific name.
		/// </summary>
		/// <param name="name">The name of the field template.</param>
		/// <returns></returns>
		public Core.Templates.FieldTemplate GetFieldTemplate(string name)
		{
			return Database.Templates.GetTemplates(typeof(FieldTemplate), true).ToList()
						.FirstOrDefault(t => string.Compare(t.Name, name, true) == 0) as FieldTemplate;
		}

		/// <summary>
		/// Gets the template representation of all field templates.
		/// </summary>
		/// <returns></returns>
		public Template[] GetFieldTemplates()
		{
			var collection = new List<Template>();
			collection.AddRange(Database.Templates.GetTemplates(typeof(FieldTemplate), true));
			collection.AddRange(Database.Templates.GetTemplates(typeof(FieldPackageTemplate), true));
			return collection.ToArray();
		}

		/// <summary>
		/// Gets the template representation of all field templates applicable to the specified table.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <returns></returns>
		public Template[] GetFieldTemplatesForTable(Simple.Table table)
		{
			VerifyArgument(table, "table");
			var collection = new List<Template>();
			AttributedItemBase[] tables = Database.Tables.ToArray().Select(t => t as AttributedItemBase).ToArray();
			collection.AddRange(Database.Templates.GetTemplates(typeof(FieldTemplate), true)
				.Where(t => (t as FieldTemplate).AppliesToTable(table)));
			collection.AddRange(Database.Templates.GetTemplates(typeof(FieldPackageTemplate), true)
				.Where(t => (t as FieldPackageTemplate).AppliesToTable(table)));
			collection.AddRange(Database.Templates.GetTemplates(typeof(RelationTemplate), true)
				.Where(t => (t as RelationTemplate).AppliesToTable(table, tables)));
			return collection.ToArray();
		}

		/// <summary>
		/// Gets the group with the specified id.
		/// </summary>
		/// <param name="idgroup">The id for the group.</param>
		/// <returns></returns>
		public Simple.Group GetGroup(int idgroup)
		{
			var group = Database.Groups.Lookup(idgroup);
			if (group != null)
				return group.ToSimple() as Simple.Group;

			return GetGroupFromCache(idgroup);
		}

		/// <summary>
		/// Gets the group with the specified name.
		/// </summary>
		/// <param name="name">The name for the group.</param>
		/// <returns></returns>
		public Simple.Group GetGroup(string name)
		{
			var group = Database.Groups.Lookup(name);
			if (group != null)
				return group.ToSimple() as Simple.Group;

			return GetGroupFromCache(name);
		}

		/// <summary>
		/// Gets the policy with the specified id.
		/// </summary>
		/// <param name="idpolicy">The id of the policy.</param>
		/// <returns></returns>
		public Simple.Policy GetPolicy(int idpolicy)
		{
			var policy = Database.Policies.Lookup(idpolicy);
			if (policy != null)
				return policy.ToSimple() as Simple.Policy;

			return GetPolicyFromCache(idpolicy);
		}

		/// <summary>
		/// Gets the policy with the specified name.
		/// </summary>
		/// <param name="name">The name of the policy.</param>
		/// <returns></returns>
		public Simple.Policy GetPolicy(string name)
		{
			var policy = Database.Policies.Lookup(name);
			if (policy != null)
				return policy.ToSimple() as Simple.Policy;

			return GetPolicyFromCache(name);
		}

		/// <summary>
		/// Gets the template representation of the relation template with a specific name.
		/// </summary>
		/// <param name="name">The name of the relation template.</param>
		/// <returns></returns>
		public RelationTemplate GetRelationTemplate(string name)
		{
			return Database.Templates.GetTemplates(true)
						.Where(t => t is RelationTemplate)
						.Select(t => t as RelationTemplate)
						.FirstOrDefault(t => string.Compare(t.Name, name, true) == 0);
		}

		/// <summary>
		/// Gets the template representation of all relation templates.
		/// </summary>
		/// <returns></returns>
		public Template[] GetRelationTemplates()
		{
			return Database.Templates.GetTemplates(typeof(RelationTemplate), true);
		}

		/// <summary>
		/// Gets the localized string with the specified id.
		/// </summary>
		/// <param name="idstring">The id of the string.</param>
		/// <returns></returns>
		public Simple.LocaleString GetString(int idstring)
		{
			var str = Database.Categories.LookupString(idstring);
			if (str != null)
				return str.ToSimple() as Simple.LocaleString;

			return GetStringFromCache(idstring);
		}

		/// <summary>
		/// Gets all available localized strings of the category with the specified id.
		/// </summary>
		/// <param name="idcategory">The id of the category.</param>
		/// <returns></returns>
		public SimpleItemCollection<Simple.LocaleString> GetStrings(int idcategory)
		{
			var category = Database.Categories.Lookup(idcategory);
			if (category != null)
				return category.LocaleStrings.ToSimple();

			return GetStringsFromCache(idcategory);
		}

		/// <summary>
		/// Gets the synchronization filter with the specified key.
		/// </summary>
		/// <param name="key">The key to look for.</param>
		/// <returns></returns>
		public Simple.SynchronizationFilter GetSynchronizationFilter(object key)
		{
			VerifyArgument(key, "key");

			var filter = Database.SynchronizationFilters.Lookup(key);
			if (filter == null)
			{
				if (key is int)
					throw new ItemDoesNotExistException("synchronization filter", (int)key);
				else
					throw new ItemDoesNotExistException("synchronization filter", key.ToString());
			}

			return filter.ToSimple();
		}
		
		/// <summary>
		/// Gets the table with the specified id.
		/// </summary>
		/// <param name="idtable">The id of the table.</param>
		/// <returns></returns>
		public Simple.Table GetTable(int idtable)
		{
			var table = Database.Tables.Lookup(idtable);
			if (table != null)
				return table.ToSimple() as Simple.Table;
			
			return GetTableFromCache(idtable);
		}

		/// <summary>
		/// Gets the table with the specified name.
		/// </summary>
		/// <param name="name">The name of the table.</param>
		/// <returns></returns>
		public Simple.Table GetTable(string name)
		{
			var table = Database.Tables.Lookup(name);
			if (table != null)
				return table.ToSimple() as Simple.Table;
			
			return GetTableFromCache(name);
		}

		/// <summary>
		/// Gets the template representation of the table template with a specific name.
		/// </summary>
		/// <param name="name">The name of the table template.</param>
		/// <returns></returns>
		public TableTemplate GetTableTemplate(string name)
		{
			return Database.Templates.GetTemplates(typeof(TableTemplate), true).ToList()
						.FirstOrDefault(t => string.Compare(t.Name, name, true) == 0) as TableTemplate;
		}

		/// <summary>
		/// Gets the template representation of all table templates.
		/// </summary>
		/// <returns></returns>
		public Template[] GetTableTemplates()
		{
			var collection = new List<Template>();
			collection.AddRange(Database.Templates.GetTemplates(typeof(TableTemplate), true));
			return collection.ToArray();
		}
		
		/// <summary>
		/// Gets the user with the specified id.
		/// </summary>
		/// <param name="iduser">The id of the user.</param>
		/// <returns></returns>
		public Simple.User GetUser(int iduser)
		{
			var user = Database.Users.Lookup(iduser);
			if (user != null)
				return user.ToSimple() as Simple.User;

			return GetUserFromCache(iduser);
		}

		/// <summary>
		/// Gets the user with the specified username.
		/// </summary>
		/// <param name="username">The username of the user.</param>
		/// <returns></returns>
		public Simple.User GetUser(string username)
		{
			var user = Database.Users.Lookup(username);
			if (user != null)
				return user.ToSimple() as Simple.User;

			return GetUserFromCache(username);
		}

		/// <summary>
		/// Refreshes the database.
		/// </summary>
		public void Refresh(bool refreshServer)
		{
			Database.Refresh(refreshServer);
            _newItemsCache.Clear();
		}

		/// <summary>
		/// Saves any changes made to the database.
		/// </summary>
		public void Save()
		{
			Database.Save();
            _newItemsCache.Clear();
		}
		
		/// <summary>
		/// Sets the Windows group that is used to add new users.
		/// </summary>
		/// <param name="group">The new Windows group.</param>
		public void SetWindowsGroup(WindowsGroup group)
		{
			Database.SetWindowsGroup(group);
		}

		private void VerifyArgument(object argument, string name)
		{
			if (argument == null)
				throw new ArgumentRequiredException(name);
		}

		private void VerifyItem(AttributedItemBase item, string itemType, object itemKey)
		{
			if (item != null)
				return;

			if (itemKey is AttributedItemBase)
				throw new ItemDoesNotExistException(itemType, (itemKey as AttributedItemBase).Id);
			if (itemKey is int)
				throw new ItemDoesNotExistException(itemType, (int)itemKey);
			throw new ItemDoesNotExistException(itemType, itemKey.ToString());
		}

		/// <summary>
		/// Requests a new category.
		/// </summary>
		/// <returns></returns>
		public Simple.Category RequestNewCategory()
		{
			return Database.Categories.RequestNew();
		}

		/// <summary>
		/// Requests a new field in the specified table.
		/// </summary>
		/// <param name="tableKey">The key that specifies the table.</param>
		/// <param name="typeKey">The key that specifies the type of field to add.</param>
		/// <returns></returns>
		public Simple.Field RequestNewField(object tableKey, object typeKey)
		{
			VerifyArgument(tableKey, "tableKey");
			VerifyArgument(typeKey, "typeKey");

			Field advancedField = null;
			Simple.Field simpleField = null;
			try
			{
				FieldType fieldType = Database.FieldTypes.Lookup(typeKey);
				if (fieldType == null)
					throw new InvalidFieldTypeException("null");
				Table table = Database.Tables.Lookup(tableKey);
				VerifyItem(table, "table", tableKey);
				advancedField = table.Fields.Add(fieldType);
				simpleField = AddNewFieldToCache(advancedField);
			}
			finally
			{
				if (advancedField != null)
					advancedField.Delete();
			}
			return simpleField;
		}

		/// <summary>
		/// Requests a new field in the specified table by applying the specified field template.
		/// </summary>
		/// <param name="tableKey">The key that specifies the table.</param>
		/// <param name="fieldTemplate">The field template to apply.</param>
		/// <returns></returns>
		public Simple.Field RequestNewField(object tableKey, FieldTemplate fieldTemplate)
		{
			Field advancedField = null;
			Simple.Field simpleField = null;
			try
			{
				VerifyArgument(tableKey, "tableKey");
				Table table = Database.Tables.Lookup(tableKey);
				VerifyItem(table, "table", tableKey);
				advancedField = table.Fields.Add(fieldTemplate);
				simpleField = AddNewFieldToCache(advancedField);
			}
			finally
			{
				if (advancedField != null)
					advancedField.Delete();
			}
			return simpleField;
		}
		
		/// <summary>
		/// Requests new fields in the specified table by applying the specified field package template.
		/// </summary>
		/// <param name="tableKey">The key that specifies the table.</param>
		/// <param name="packageTemplate">The field package template to apply.</param>
		/// <returns></returns>
		public Simple.Field[] RequestNewFields(object tableKey, FieldPackageTemplate packageTemplate)
		{
			VerifyArgument(tableKey, "tableKey");
			VerifyArgument(packageTemplate, "packageTemplate");

			Field[] fields = null;
			var newFields = new List<Simple.Field>();
			try
			{
				Table table = Database.Tables.Lookup(tableKey);
				VerifyItem(table, "table", tableKey);
				fields = table.Fields.ApplyTemplates(packageTemplate);

				if (fields != null && (fields.Length > 0))
				{
					Simple.Field simpleField;
					foreach (Field field in fields)
					{
						simpleField = AddNewFieldToCache(field);
						if (simpleField != null)
							newFields.Add(simpleField);
					}
				}
			}
			finally
			{
				if (fields != null)
				{
					foreach (Field field in fields.Where(f => f.Id < 0))
					{
						field.Delete();
					}
				}
			}
			return newFields.ToArray();
		}

		/// <summary>
		/// Requests a new group.
		/// </summary>
		/// <returns></returns>
		public Simple.Group RequestNewGroup()
		{
			Group advancedGroup = null;
            Simple.Group simpleGroup = null;
			try
			{
				advancedGroup = Database.Groups.Add();
                simpleGroup = AddNewGroupToCache(advancedGroup);
			}
			finally
			{
				if(advancedGroup != null)
					advancedGroup.Delete();
			}
			return simpleGroup;
		}

		/// <summary>
		/// Requests a new policy.
		/// </summary>
		/// <returns></returns>
		public Simple.Policy RequestNewPolicy()
		{
			Policy advancedPolicy = null;
            Simple.Policy simplePolicy = null;
			try
			{
				advancedPolicy= Database.Policies.Add();
                simplePolicy = AddNewPolicyToCache(advancedPolicy);
			}
			finally
			{
				if(advancedPolicy != null)
					advancedPolicy.Delete();
			}
			return simplePolicy;
		}

		/// <summary>
		/// Requests a new relation between two the specified tables.
		/// </summary>
		/// <param name="table">The table (or table key).</param>
		/// <param name="fieldAsField"></param>
		/// <param name="relatedTable">The related table (or table key).</param>
		/// <returns></returns>
		public Simple.Relation RequestNewRelation(object table, bool fieldAsField, object relatedTable)
		{
			Relation advancedRelation = null;
			Simple.Relation simpleRelation = null;
			try
			{
				advancedRelation = Database.Relations.Add(table, fieldAsField, relatedTable, !fieldAsField);
                simpleRelation = AddNewRelationToCache(advancedRelation);
            }
			finally
			{
				if(advancedRelation != null)
					advancedRelation.Delete();
			}
			return simpleRelation;
		}
		
		/// <summary>
		/// Requests a new relation between two tables defined by a relation template.
		/// </summary>
		/// <param name="relationTemplate">The relation template.</param>
		/// <returns></returns>
		public Simple.Relation RequestNewRelation(RelationTemplate relationTemplate)
		{
			Relation advancedRelation = null;
			Simple.Relation simpleRelation = null;
			try
			{
				advancedRelation = Database.Relations.Add(relationTemplate);
                simpleRelation = AddNewRelationToCache(advancedRelation);
            }
			finally
			{
				if(advancedRelation != null)
					advancedRelation.Delete();
			}
			return simpleRelation;
		}

		/// <summary>
		/// Requests a new localized string to the category with the specified id.
		/// </summary>
		/// <param name="idcategory">The id of the category.</param>
		/// <returns></returns>
		public Simple.LocaleString RequestNewString(int idcategory)
		{
			Simple.LocaleString[] strings = RequestNewStrings(idcategory, 1);
			if(strings != null && strings.Length == 1)
				return strings[0];		
			return null;
		}

		/// <summary>
		/// Requests a new synchronization filter.
		/// </summary>
		/// <returns></returns>
		public Simple.SynchronizationFilter RequestNewSynchronizationFilter()
		{
			SynchronizationFilter filter = null;
			Simple.SynchronizationFilter clone = null;
			try
			{
				filter = Database.SynchronizationFilters.Add(Guid.NewGuid().ToString());
				clone = filter.ToSimple();
				clone.Name = string.Empty;
			}
			finally
			{
				Database.SynchronizationFilters.Delete(filter);
			}
			return clone;
		}

		/// <summary>
		/// Requests an amount of new localized strings to the category with the specified id.
		/// </summary>
		/// <param name="idcategory">The id of the category.</param>
		/// <param name="count">The amount of strings to add.</param>
		/// <returns></returns>
		public Simple.LocaleString[] RequestNewStrings(int idcategory, int count)
		{
			List<Simple.LocaleString> strings = new List<Simple.LocaleString>();
			Category category = null;
			bool tempCategoryAdded = false;
			try
			{
				category = Database.Categories.Lookup(idcategory);
				if (category == null && idcategory < 0)
				{
					var newCategory = GetCategoryFromCache(idcategory);
					if (strings != null)
					{
						tempCategoryAdded = true;
						category = Database.Categories.Add(newCategory);
					}
				}

				VerifyItem(category, "category", idcategory);
				strings = category.LocaleStrings.ConstructNewSimpleStrings(idcategory, count);
			}
			finally
			{
				if (category != null)
				{
					if (tempCategoryAdded)
						category.Delete();
				}
			}
			return strings.ToArray();
		}

		/// <summary>
		/// Requests a new table.
		/// </summary>
		/// <returns></returns>
		public Simple.Table RequestNewTable()
		{
			Table advancedTable = null;
			Simple.Table simpleTable = null;
			try
			{
				advancedTable = Database.Tables.Add();
				simpleTable = AddNewTableToCache(advancedTable);
			}
			finally
			{
				if(advancedTable != null)
					advancedTable.Delete();
			}
			return simpleTable;
		}

		/// <summary>
		/// Requests a new table by applying the specified table template.
		/// </summary>
		/// <param name="tableTemplate">The table template to apply.</param>
		/// <returns></returns>
		public Simple.Table RequestNewTable(TableTemplate tableTemplate)
		{
			Table advancedTable = null;
			Simple.Table simpleTable = null;
			try
			{
				advancedTable = Database.Tables.Add(tableTemplate);
				simpleTable = AddNewTableToCache(advancedTable);
			}
			finally
			{
				if (advancedTable != null)
					advancedTable.Delete();
			}
			return simpleTable;
		}
		
		/// <summary>
		/// Requests a new users.
		/// </summary>
		/// <returns></returns>
		public Simple.User RequestNewUser()
		{
			User advancedUser = null;
			Simple.User simpleUser = null;
			try
			{
				advancedUser = Database.Users.Add();
				simpleUser = AddNewUserToCache(advancedUser);
			}
			finally
			{
				if(advancedUser != null)
					advancedUser.Delete();
			}
			return simpleUser;
		}
	}
}

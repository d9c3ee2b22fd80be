/*
 * Holds the database's security policies, loaded from every "policy" element of the database
 * structure without any id filter. New policies are created blank, from a name, or from a simple
 * policy copy. Each Add places the policy in Items before setting values, and if anything fails it
 * passes the policy to Delete and throws AddItemException. Lookup matches names ignoring case.
 * ProvideItemFromElement refreshes existing instances or creates new ones when Refresh reloads the
 * structure, and ToSimple converts the whole collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Meta;
using Nordalix.Database.Administration.Core.Templates;
using Nordalix.Database.Administration.Core.Utils;
using Nordalix.Database.Administration.Simple;

namespace Nordalix.Database.Administration.Full
{
    /// <summary>
    /// Security policy in a Lime database.
    /// </summary>
    /// <remarks>
    /// Only administrator users can make changes to anything related to policies.
    /// </remarks>
    /// <seealso cref="Database"/>
    public class PolicyCollection :
        AttributedItemCollection<Policy>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PolicyCollection"/> class.
        /// </summary>
        /// <param name="database">
        /// The database that the collection is associated with.
        /// </param>
        /// <remarks>
        /// This constructor is internal to prevent others than the <see cref="Database"/>
        /// class from instantiating a collection.
        /// Security policies require elevated privilegies.
        /// </remarks>
        internal PolicyCollection(Database database)
            : base(database)
        {
            // One Policy is created per element, in document order.
            this.Items.AddRange(
                database.DatabaseStructure.Elements("policy").Select(
                    i => new Policy(database, this, i)));
        }

        /// <summary>
        /// Accepts only a simple policy in the New state whose id is absent and whose non-blank
        /// name is unused, ignoring case. includeMembers chooses Merge when true and MergePolicy
        /// otherwise. The merge runs after the policy is already in Items, so a failing merge still
        /// leaves it for Delete in the catch block.
        /// </summary>
        internal Policy Add(Nordalix.Database.Administration.Simple.Policy simplePolicy,
            bool includeMembers)
        {
            if (simplePolicy == null)
            {
                throw new ArgumentRequiredException("simplePolicy");
            }

            if (simplePolicy.State != ItemState.New)
            {
                throw new ItemStateException(
                    "policy", simplePolicy.Id, simplePolicy.State, ItemState.New);
            }

            if (this.Lookup(simplePolicy.Id) != null)
            {
                throw new ItemAlreadyAddedException("policy", simplePolicy.Id);
            }

            // Abort if a policy with the same name already exists.
            if (!string.IsNullOrWhiteSpace(simplePolicy.Name) &&
                this.Lookup(simplePolicy.Name) != null)
            {
                throw new ItemAlreadyExistsException("policy", simplePolicy.Name);
            }

            Policy policy = null;

            try
            {
                // The simple policy's Id is passed on, so the full policy keeps its identity.
                policy = new Policy(this.Database, this, simplePolicy.Id);
                this.Items.Add(policy);

                if (includeMembers)
                {
                    policy.Merge(simplePolicy);
                }
                else
                {
                    policy.MergePolicy(simplePolicy);
                }
            }
            catch (Exception ex)
            {
                if (policy != null)
                {
                    policy.Delete();
                }

                throw new AddItemException("policy", ex);
            }

            return policy;
        }

        /// <summary>
        /// Adds a new <see cref="Policy"/> to the collection.
        /// </summary>
        /// <returns>
        /// The newly added <see cref="Policy"/>.
        /// </returns>
        internal Policy Add()
        {
            Policy policy = null;

            try
            {
                // A blank policy with no name. Only the successful add is logged.
                policy = new Policy(this.Database, this);

                // Newly created instances need to be added to the collection.
                this.Items.Add(policy);

                PolicyCollection._log.Info("Added policy.");
            }
            catch (Exception ex)
            {
                if (policy != null)
                {
                    policy.Delete();
                }

                throw new AddItemException("policy", ex);
            }

            return policy;
        }

        /// <summary>
        /// Adds a new <see cref="Policy"/> to the collection.
        /// </summary>
        /// <param name="name">
        /// Name of the new policy.
        /// </param>
        /// <returns>
        /// The newly added <see cref="Policy"/>.
        /// </returns>
        public Policy Add(string name)
        {
            Policy policy = null;

            try
            {
                policy = new Policy(this.Database, this);

                // Newly created instances need to be added to the collection.
                this.Items.Add(policy);

                // The name is set only after the policy joins Items, so an exception from the
                // setter still leaves the policy for Delete in the catch block.
                policy.Name = name;

                PolicyCollection._log.InfoFormat(
                    "Added policy. [name={0}]", name);
            }
            catch (Exception ex)
            {
                if (policy != null)
                {
                    policy.Delete();
                }

                throw new AddItemException("policy", name, ex);
            }

            return policy;
        }

        /// <summary>
        /// Returns the policy with the specfied name.
        /// </summary>
        /// <param name="key">
        /// Name of the policy to find.
        /// </param>
        /// <returns>
        /// The <see cref="Policy"/> with the specified name.
        /// </returns>
        public override Policy Lookup(string key)
        {
            // Exact match ignoring case. SingleOrDefault throws InvalidOperationException if two
            // policies match, and a null key matches only policies whose Name is null.
            return this.Items.SingleOrDefault(p => string.Compare(p.Name, key, true) == 0);
        }

        /// <summary>
        /// Parses a <see cref="Policy"/> from an XML element.
        /// </summary>
        /// <param name="element">
        /// The <see cref="System.Xml.Linq.XElement"/> to parse.
        /// </param>
        /// <returns>
        /// A <see cref="Policy"/>.
        /// </returns>
        protected override Policy ProvideItemFromElement(XElement element)
        {
            // Is there an existing value?
            Policy policy = this.Lookup(element.GetAttributeValueInt("idtable", 0));

            // A policy already holding the id read from the element is refreshed in place.
            // Otherwise a new Policy is built from the element.
            if (policy != null)
            {
                policy.Refresh(element);
            }
            else
            {
                // No existing policy with the given id.
                policy = new Policy(this.Database, this, element);
            }

            return policy;
        }

        /// <summary>
        /// Refreshes the collection by updating its data from the database.
        /// </summary>
        public override void Refresh()
        {
            // Hands the current policy elements of the database structure to the base Refresh
            // overload.
            this.Refresh(this.Database.DatabaseStructure.Elements("policy"));
        }

        internal SimpleItemCollection<Nordalix.Database.Administration.Simple.Policy> ToSimple()
        {
            SimpleItemCollection<Nordalix.Database.Administration.Simple.Policy> collection =
                new SimpleItemCollection<Nordalix.Database.Administration.Simple.Policy>();

            // Converts a snapshot of the collection, one simple policy per item, in collection
            // order.
            foreach (Policy policy in this.ToArray())
            {
                collection.Add(policy.ToSimple() as Nordalix.Database.Administration.Simple.Policy);
            }

            return collection;
        }
    }
}

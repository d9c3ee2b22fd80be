/*
 * Base for items that keep their owning collection as dynamic, so any collection with a matching
 * Delete method works at runtime. Delete marks the item Deleted and then removes it from that
 * collection, and CollectBatchItems adds only changed items to a batch.
 */
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Simple;

namespace Nordalix.Database.Administration.Full
{
    public abstract class Item : ItemBase
    {
        protected Item(Database database, dynamic Collection)
            : base(database)
        {
            this.Collection = Collection;
        }

        private dynamic Collection { get; set; }

        internal virtual void CollectBatchItems(Batch batch)
        {
            if (this.State != ItemState.Unmodified)
            {
                batch.AddItem(this);
            }
        }

        public override void Delete()
        {
            State = ItemState.Deleted;

            if (Collection != null)
            {
                // This call is bound at runtime; a collection without a matching Delete method
                // throws RuntimeBinderException.
                Collection.Delete(this);
            }
        }

        internal abstract bool Execute(Batch batch);
    }
}

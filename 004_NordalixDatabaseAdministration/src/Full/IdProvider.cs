/*
 * Hands out decreasing negative ids from shared static state: -1 first, then -2.
 */
namespace Nordalix.Database.Administration.Full
{
    public static class IdProvider
    {
        static IdProvider()
        {
        }
        private static int _id;

        public static int GetNextId()
        {
            _id--;
            return _id;
        }
    }
}

/*
 * Names keys for stored user id, user token and store id values.
 */
namespace MelbeTo.Common
{
    public enum StorageKeys
   {
       UserId,
       UserToken,
       StoreId
   };
}

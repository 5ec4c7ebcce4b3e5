/*
 * Reads, inserts and deletes SyncData records, looked up by a user's id or user name together with
 * a name.
 */
using MelbeTo.Common.Entities;

namespace MelbeTo.Core
{
    public interface ISyncDataRepository
    {
        SyncData GetSyncDataByUserId(string UserId, string Name);
        SyncData GetSyncDataByUserName(string UserName, string Name);
        void Insert(SyncData data);
        void Delete(string UserId, string Name);
    }
}

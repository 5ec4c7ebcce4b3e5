/*
 * A SQLite row that queues a note or contact item for a location. Its UploadState is turned into
 * display values by the read-only Status and ErrorImage properties.
 */
using System;
using SQLite;

namespace MelbeTo.Common.Entities
{
    public class LocationAccountQueueItem:BaseEntity
    {
        public LocationAccountQueueItem() { }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public virtual UploadState UploadState { get; set; }

        public virtual string AccountItem { get;set;}

        public virtual long LocationId { get; set; }

        public virtual string LocationName { get; set; }

        public virtual DateTime CreatedModifiedDateTime { get; set; }

        public virtual string AccountItemName { get; set; }

        /// <summary>
        /// Tells whether the queued item is a note or a contact.
        /// </summary>
        public virtual LocationAccountItemType ItemType { get; set; }

        public virtual string UserId { get; set; }

        /// <summary>
        /// PendingUpload, ProcessingUpload and Uploaded each get their own text. Error and Draft
        /// both reach the final branch and read ERROR.
        /// </summary>
        public virtual string Status 
        {
            get 
            {
                if (this.UploadState == Entities.UploadState.PendingUpload)
                    return "WAITING TO SYNC";
                else if(this.UploadState == Entities.UploadState.ProcessingUpload)
                    return "SYNCING";
                else if (this.UploadState == Entities.UploadState.Uploaded)
                    return "COMPLETE";
                else
                    return "ERROR";
            }
        }

        public virtual string ErrorImage
        {
            get
            {
                // Gives a resource image name only in the Error state, and every other state,
                // Draft included, yields an empty string.
                return this.UploadState == Entities.UploadState.Error ? "res:history_error" : String.Empty;
            }
        }
    }
}

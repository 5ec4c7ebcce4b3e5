/*
 * Defines enums for question answer formats, packet user entry fields, packet answer kinds and the
 * upload state of queued items.
 */
namespace MelbeTo.Common.Entities
{
    /// <summary>
    /// Values are explicit and have gaps, so casts must use these exact numbers and not positions.
    /// </summary>
    public enum AnswerType
    {
        FreeFromText = 1,
        Date = 2,
        Currency = 4,
        Numeric = 6,
        MultipleChoice = 8,
        MultipleSelect = 10,
        MultipleSelectFollowUp = 12,
        Scale = 14,
        Temp = 15,
        EquipmetnTemp = 16

    }

    public enum PacketUserEntryAnswerType
    {
        Price = 0,
        Quantity = 1,
        FreeFormText = 2


    }

    public enum PacketAnswerType
    {
        General = 0,
        Product = 1
    }

    /// <summary>
    /// LocationAccountQueueItem turns each state into status text, and only Error gets an error
    /// image.
    /// </summary>
    public enum UploadState
    {
        Draft = 0,
        PendingUpload = 1,
        ProcessingUpload = 2,
        Uploaded = 3,
        Error = 4
    }
}

/*
 * Names two kinds of data packet: user data and question data.
 */
namespace MelbeTo.Core.Helpers
{
    public enum DataPacketType
    {
        UserData,
        QuestionData
    }
}

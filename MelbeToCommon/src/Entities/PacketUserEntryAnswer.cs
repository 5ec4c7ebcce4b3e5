/*
 * Holds one typed-in answer to a question, with its entry type and the question's id, text and
 * answer type.
 */
namespace MelbeTo.Common.Entities
{
    public class PacketUserEntryAnswer
    {
        public string Answer { get; set; }
        public PacketUserEntryAnswerType UserEntryAnswerType { get; set; }

        public string QuestionId { get; set; }
        public string QuestionText { get; set; }
        public string AnswerTypeId { get; set; }
    }
}

namespace MelbeTo.Common.Entities
{
    /// <summary>
    /// Holds either a chosen answer (AnswerId) or a product answer (ProductId) for a question.
    /// </summary>
    public class PacketAnswer
    {
        /// <summary>
        /// Question Id from the question answer table.
        /// </summary>
        public string QuestionId { get; set; }

        public string QuestionText { get; set; }

        public string AnswerTypeId { get; set; }

        public string AnswerId { get; set; }

        public string AnswerText { get; set; }

        public PacketAnswerType AnswerType { get; set; }

        /// <summary>
        /// not very elegant, but prefer a strongly typed object over anonymous types
        /// </summary>
        public string ProductId { get; set; }

        public string ProductText { get; set; }

        /// <summary>
        /// FloatBar Sensor Replacement backend process.
        /// </summary>
        public string SensorId { get; set; }

        /// <summary>
        /// If AnswerId is set, two answers match on question and AnswerId. Otherwise they match on
        /// question and ProductId. Text fields are never compared. GetHashCode is not overridden.
        /// </summary>
        public override bool Equals(object obj)
        {
            var compare = obj as PacketAnswer;
            if (compare == null)
            {
                return false;
            }
            if (QuestionId != compare.QuestionId)
            {
                return false;
            }
            if (AnswerId != null)
            {
                return (AnswerId == compare.AnswerId);
            }
            return (ProductId == compare.ProductId);
        }
    }
}

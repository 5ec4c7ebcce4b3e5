/*
 * An answer option for a question whose text form is its AnswerText. Two options are equal when
 * their AnswerId strings match, so text and sort order are ignored.
 */
using Newtonsoft.Json;

namespace MelbeTo.Common.Entities
{
    public class QuestionHasAnswer
    {
        public string AnswerId { get; set; }

        public string AnswerText { get; set; }

        public int SortOrder { get; set; }

        public bool DeleteFlag { get; set; }

        public override string ToString()
        {
            return AnswerText;
        }

        public override bool Equals(object obj)
        {
            QuestionHasAnswer source = (QuestionHasAnswer)obj;

            return this.AnswerId == source.AnswerId;
        }
    }
}

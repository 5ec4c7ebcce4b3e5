/*
 * A product linked to a question, with an optional temperature range and a sort order. It prints
 * as Name and equals another only when the ProductId strings match.
 */
namespace MelbeTo.Common.Entities
{
    public class QuestionHasProduct
    {
        public string ProductId { get; set; }

        public string Name { get; set; }       

        public decimal? MinTemp { get; set; }

        public decimal? MaxTemp { get; set; }

        public bool DeleteFlag { get; set; }

        public long SortOrder { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            QuestionHasProduct source = (QuestionHasProduct)obj;

            return this.ProductId == source.ProductId;
        }
    }
}

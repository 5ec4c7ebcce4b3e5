namespace MelbeTo.Common.Entities
{
    /// <summary>
    /// The product id here is numeric, while PacketAnswer.ProductId is a string.
    /// </summary>
    public class ProductList
    {
        /// <summary>
        /// Id and Name of the product
        /// </summary>
        public long ProductId { get; set; }
        public string Name { get; set; }
    }
}

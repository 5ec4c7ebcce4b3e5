namespace MelbeTo.Common.Entities
{
    //This is used to allow for questions to have a reference shot. I.e. Is the fridge clean.
    //Please select your answer based on the example below.

    public class QuestionHasImage
    {
        public string ImageId { get; set; }
        public string ImageName { get; set; }
        public string Description { get; set; }
        public int SortOrder { get; set; }
        public bool DeleteFlag { get; set; }

        /// <summary>
        /// Prefix path specificed by the api to enable viewing the asset.
        /// </summary>
        public string ImageFullPath { get; set; }
    }
}

using System.Collections.Generic;
using MelbeTo.Common.Entities;
using System.Linq;

namespace MelbeTo.Common
{
    //used by backend admin portal
    public class Packet : BaseEntity
    {
        private bool _hasBeenViewed;

        public Packet()
        {
            Answers = new List<PacketAnswer>();
            UserEntryAnswers = new List<PacketUserEntryAnswer>();

        }

        public string CompanyId { get; set; }

        public string DivisionId { get; set; }

        public string TeamId { get; set; }

        public string TerritoryId { get; set; }

        public string LocationId { get; set; }

        /// <summary>
        /// Question feedback. Add note to each question
        /// </summary>
        public string FeedbackText { get; set; }

        /// <summary>
        /// Counts all media, both photos and videos.
        /// </summary>
        public int NumberOfAttachments
        {
            get
            {
                if (Media != null)
                {
                    return Media.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// List of Answers per Survey
        /// </summary>
        public List<PacketAnswer> Answers { get; set; }

        /// <summary>
        /// List of Answers per Survey
        /// </summary>
        public List<PacketUserEntryAnswer> UserEntryAnswers { get; set; }

        //List of media attachements per answer

        /// <summary>
        /// List of names of file attachements
        /// </summary>
        public List<string> Media { get; set; }


        public string DeviceInformation { get; set; }

        public string SurveyId { get; set; }
        public string QuestionId { get; set; }
        public string QuestionText { get; set; }
        public string AnswerTypeId { get; set; }

        /// <summary>
        /// Overwritten by UserSessionState.SetPacket with the run's start time.
        /// </summary>
        public string SurveyStartDateTime { get; set; }

        // Added to handlecases where question begins a new set of questions, holdover packets should have a previous packets display id. The set of questions that are displayed would need to be linked.
        public string DisplayGroupID { get; set; }

        public string CreatedDate { get; set; }

        public string UserID { get; set; }

        public string Latitude { get; set; }
        public string Longitude { get; set; }

        public int SortOrder { get; set; }

        //If the question requires an image and the user already has created an image then tempoverride would be true.  Indicates to the 
        //api to insert cur_no_img over cur_yes_img
        public bool TempOverride { get; set; }



        /// <summary>
        /// Whether or not the packet has been viewed in the phone app.  To determine red vs. black icon
        /// </summary>
        public bool HasBeenViewed
        {
            get { return _hasBeenViewed; }
            set { _hasBeenViewed = value; }
        }

        /// <summary>
        /// A file counts as a photo if its name contains ".jpg" anywhere, and the match is
        /// case-sensitive. Every other file, including ".JPG" and ".png", is counted as a video
        /// below.
        /// </summary>
        public int GetNumberOfPhotoAttachments()
        {
            if (Media != null)
            {
                return Media.Where(s => s.Contains(".jpg")).ToList().Count;
            }
            return 0;
        }

        public int GetNumberOfVideoAttachments()
        {
            if (Media != null)
            {
                return Media.Where(s => !s.Contains(".jpg")).ToList().Count;
            }
            return 0;
        }

        /// <summary>
        /// Equality uses location, survey, question and the first non-null product id in Answers,
        /// so one question can have a separate packet for each product. GetHashCode is not
        /// overridden to match this, so Packet should not be used as a dictionary or set key by
        /// value.
        /// </summary>
        public override bool Equals(object obj)
        {
            Packet compare = null;
            if (obj is Packet)
            {
                compare = (Packet)obj;
            }
            else
            {
                return false;
            }
            var equals = false;
            if (LocationId == compare.LocationId && SurveyId == compare.SurveyId && QuestionId == compare.QuestionId &&
                GetProductID(Answers) == GetProductID(compare.Answers))
            {
                equals = true;
            }
            return equals;

        }

        /// <summary>
        /// Returns null when there are no answers or none of them carry a product. Two packets
        /// without products on the same question then compare as equal.
        /// </summary>
        private string GetProductID(List<PacketAnswer> answers)
        {
            string productId = null;
            if (answers != null && answers.Count > 0)
            {
                var answer = answers.FirstOrDefault(s => s.ProductId != null);
                if (answer != null)
                {
                    productId = answer.ProductId;

                }
            }

            return productId;
        }


    }
}

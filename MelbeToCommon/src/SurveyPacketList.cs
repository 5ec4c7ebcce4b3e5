using System;
using System.Collections.Generic;
using MelbeTo.Common.Entities;
using System.Linq;

namespace MelbeTo.Common
{
    //not a user entity just the app entity
    //used by backend admin portal
    public class SurveyPacketList : BaseEntity
    {
        /// <summary>
        /// Each new list gets a fresh Guid, which callers use as its key in CurrentAnswerList.
        /// </summary>
        public SurveyPacketList()
        {
            PacketList = new List<Packet>();
            Id = Guid.NewGuid();
        }


        public IList<Packet> PacketList { get; set; }

        public string SurveyId { get; set; }

        public string SurveyName { get; set; }

        public int NumberOfQuestions { get; set; }

        public Guid Id { get; set; }

        public string SurveyStartDateTime { get; set; }

        /// <summary>
        /// soley used for purpose of creating history screen
        /// </summary>
        public DateTime CreateDateTime { get; set; }

        public DateTime SurveyCompleteDateTime { get; set; }

        public UploadState SurveyUploadStatus { get; set; }

        public string Latitude { get; set; }
        public string Longitude { get; set; }

        public string CompanyId { get; set; }
        public string CompanyName { get; set; }

        public string LocationId { get; set; }
        public string LocationName { get; set; }

        public string TerritoryId { get; set; }
        public string TerritoryName { get; set; }

        public string TeamId { get; set; }
        public string TeamName { get; set; }

        public string DivisionId { get; set; }
        public string DivisionName { get; set; }

        public int GetNumberOfPackets()
        {
            if (PacketList == null)
            {
                return 0;
            }
            return PacketList.Count;
        }

        public int GetPhotoNumberOfAttachments()
        {
            if (PacketList == null)
            {
                return 0;
            }
            return PacketList.Sum(s => s.GetNumberOfPhotoAttachments());
        }

        public int GetVideoNumberOfAttachments()
        {
            if (PacketList == null)
            {
                return 0;
            }
            return PacketList.Sum(s => s.GetNumberOfVideoAttachments());
        }

        /// <summary>
        /// This is used to show the number of questions answered on the history screen.
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfQuestionsAnswered()
        {
            if (PacketList == null)
            {
                return 0;
            }
            // Counts distinct question ids, so several product packets for one question count
            // once.
            return PacketList.GroupBy(s => s.QuestionId).ToList().Count;
        }

        /// <summary>
        /// This dummy function is used in the admin portal to allow for showing the device info.  Yes it is also in packet
        /// </summary>
        /// <returns></returns>
        public string GetDeviceInformation()
        {
            // Takes device information only from the first packet.
            if (PacketList != null && PacketList.Count > 0)
            {
                return PacketList.FirstOrDefault().DeviceInformation;
            }
            return String.Empty;
        }

        /// <summary>
        ///This is used if a question that was previoulsy answered was revisited and then changed the answer.  
        ///Prior packets are removed and new packets are added.
        /// </summary>
        /// <param name="questionId"></param>
        public void RemovePacketsForQuestion(string questionId)
        {
            // ToList makes a copy first, so removing from PacketList inside the loop is allowed.
            // Throws if PacketList is null.
            var packets = PacketList.Where(s => s.QuestionId == questionId).ToList();
            if (packets != null)
            {
                foreach (var p in packets)
                {
                    PacketList.Remove(p);
                }
            }
        }
    }
}

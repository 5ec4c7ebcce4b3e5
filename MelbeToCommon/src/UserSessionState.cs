/*
 * Keeps a user's in-progress survey state in four dictionaries. The survey, its question set and
 * the last question index are each keyed by the survey id concatenated with the location id, while
 * answer runs (SurveyPacketList) are keyed by one Guid per run. SetSurvey and SetQuestions must
 * load a survey before the index, navigation and validation lookups return anything, and
 * SetSurveyPacketList must create a run before SetPacket will store packets in it. Getters report
 * a missing entry as 0, -1, null or an empty string rather than throwing. CleanupHistory trims old
 * uploaded runs so the answer dictionary does not grow without bound.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MelbeTo.Common.Entities;
using SQLite;

namespace MelbeTo.Common
{
    public class UserSessionState : BaseEntity
    {
        /// <summary>
        /// SQLite assigns this value on insert because of the AutoIncrement attribute.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }

        public string UserId { get; set; }

        public String LastSurveyId { get; set; }

        public DateTime LastRefresh { get; set; }

        //current question index by survey/Location id combination
        public IDictionary<string, int> LastQuestionCollection { get; set; }

        /// <summary>
        /// Keyed by surveyId + locationId, the same string key form used by CurrentQuestionList and
        /// LastQuestionCollection.
        /// </summary>
        public IDictionary<string, Survey> CurrentSurveyList { get; set; }

        public IDictionary<string, QuestionAnswersInitData> CurrentQuestionList { get; set; }

        /// <summary>
        /// Keyed by a Guid per run rather than by survey and location, so several runs of one
        /// survey at one location can exist side by side.
        /// </summary>
        public IDictionary<Guid, SurveyPacketList> CurrentAnswerList { get; set; }

        /// <summary>
        /// All four dictionaries start empty so the setters, which call ContainsKey without a null
        /// check, work on a new instance.
        /// </summary>
        public UserSessionState()
        {
            LastQuestionCollection = new Dictionary<string, int>();
            CurrentSurveyList = new Dictionary<string, Survey>();
            CurrentQuestionList = new Dictionary<string, QuestionAnswersInitData>();
            CurrentAnswerList = new Dictionary<Guid, SurveyPacketList>();
        }

        /// <summary>
        /// Handling multiple survey takings
        /// </summary>
        /// <param name="surveyId"></param>
        /// <param name="locationId"></param>
        /// <returns></returns>
        public int GetCurrentSurveyQuestionIndex(string surveyId, long locationId)
        {
            // Defaults to 0 so a survey never started at this location begins at the first
            // question.
            var questionIndex = 0;

            // String concatenation: surveyId "7" and locationId 42 give the key "742".
            var key = surveyId + locationId;

            if (LastQuestionCollection != null && LastQuestionCollection.ContainsKey(key))
            {
                LastQuestionCollection.TryGetValue(key, out questionIndex);
            }
            return questionIndex;
        }

        /// <summary>
        /// Clears only the saved position, so the next GetCurrentSurveyQuestionIndex returns 0; the
        /// cached survey, questions and answer runs stay.
        /// </summary>
        public void RemoveCurrentSurveyQuestionIndex(string surveyId, long locationId)
        {

            var key = surveyId + locationId;

            if (LastQuestionCollection != null && LastQuestionCollection.ContainsKey(key))
            {
                LastQuestionCollection.Remove(key);
            }
        }


        /// <summary>
        /// Counts only top-level questions (ParentQuestionId == 0) and reports true once
        /// questionIndex reaches or passes that count; child questions do not add to it.
        /// </summary>
        public bool IsLastQuestionInSurvey(string surveyId, long locationId, int questionIndex)
        {
            var isLast = true;
            var key = surveyId + locationId;
            QuestionAnswersInitData questionCollection = null;

            CurrentQuestionList.TryGetValue(key, out questionCollection);

            if (questionCollection == null)
            {
                // With no question set loaded for this key the result is false, not true.
                return false;
            }
            var topLevelQuestions = questionCollection.QuestionList;


            if (topLevelQuestions != null)
            {
                // Example: with 5 top-level questions, index 4 gives 5 > 4 so not last, while
                // index 5 or higher leaves isLast true.
                var topLevelQCount = topLevelQuestions.Where(s => s.ParentQuestionId == 0).ToList().Count;
                if (topLevelQCount > questionIndex)
                {
                    isLast = false;
                }

            }

            // A null QuestionList skips the count and leaves isLast true.
            return isLast;
        }

        /// <summary>
        /// The position is within the full question list, child questions included, so it can
        /// differ from the top-level count used by IsLastQuestionInSurvey; -1 means either no list
        /// is loaded or no question has that id.
        /// </summary>
        public int GetQuestionIndex(string surveyId, long locationId, string questionId)
        {
            var questionList = GetQuestionList(surveyId, locationId);
            if (questionList != null)
            {

                var question = questionList.FirstOrDefault(s => s.QuestionId == questionId);
                if (question != null)
                {
                    return questionList.IndexOf(question);
                }
                return -1;

            }
            return -1;
        }

        /// <summary>
        /// Returns the cached list object itself, so changes a caller makes to it are seen by every
        /// other lookup; null when nothing is loaded for the key.
        /// </summary>
        public List<Question> GetQuestionList(string surveyId, long locationId)
        {
            var key = surveyId + locationId;
            QuestionAnswersInitData questionCollection = null;
            CurrentQuestionList.TryGetValue(key, out questionCollection);
            if (questionCollection == null)
            {
                return null;
            }
            return questionCollection.QuestionList;
        }

        /// <summary>
        /// Builds a newline-separated message naming each question that requires a picture but
        /// whose packet has no ".jpg" attachment and no feedback text; an empty string means
        /// nothing was flagged, or the questions or the run are not loaded.
        /// </summary>
        public string GetValidatedPicturesForSurvey(string surveyId, long locationId, Guid id)
        {
            var notes = string.Empty;
            var questionList = GetQuestionList(surveyId, locationId);
            if (questionList == null)
            {
                return notes;
            }

            SurveyPacketList surveyPacketList = null;

            if (CurrentAnswerList != null && CurrentAnswerList.ContainsKey(id))
            {
                CurrentAnswerList.TryGetValue(id, out surveyPacketList);
                if (surveyPacketList != null && surveyPacketList.PacketList != null && surveyPacketList.PacketList.Count > 0)
                {
                    foreach (var packet in surveyPacketList.PacketList)
                    {
                        //if there are not attachments check to see if the text has text if there is no text and there are no
                        //pictures then check to see if the question requires that there is a picture.
                        if (packet.GetNumberOfPhotoAttachments() == 0 && string.IsNullOrEmpty(packet.FeedbackText))
                        {
                            // A packet whose question is not in the loaded list adds no note.
                            var question = questionList.FirstOrDefault(s => s.QuestionId == packet.QuestionId);
                            if (question != null)
                            {
                                // A null RequirePicture counts as not required.
                                if (question.RequirePicture != null)
                                {
                                    if (question.RequirePicture.Value)
                                    {
                                        // Names the question by its SortOrder, not its list
                                        // position, e.g. SortOrder 3 adds "Question 3 requires a
                                        // picture and does not include one"; a question with
                                        // several such packets gets one line per packet.
                                        notes = notes + "Question " + question.SortOrder + " requires a picture and does not include one\n";
                                    }
                                }
                            }
                        }
                    }

                }
            }
            return notes;
        }

        /// <summary>
        /// Returns only the first packet for the question; a question can hold several packets
        /// (SetPacket keeps one per product id), and GetPackets returns them all.
        /// </summary>
        public Packet GetPacket(Guid id, string questionId)
        {
            Packet packet = null;

            SurveyPacketList surveyPacketList = null;
            if (CurrentAnswerList != null && CurrentAnswerList.ContainsKey(id))
            {
                CurrentAnswerList.TryGetValue(id, out surveyPacketList);
                if (surveyPacketList != null && surveyPacketList.PacketList != null && surveyPacketList.PacketList.Count > 0)
                {
                    packet = surveyPacketList.PacketList.FirstOrDefault(s => s.QuestionId == questionId);
                }
            }
            return packet;
        }

        /// <summary>
        /// Returns null when the run is missing or has no packets, but an empty list when packets
        /// exist and none match the question, so callers must handle both.
        /// </summary>
        public IList<Packet> GetPackets(Guid id, string questionId)
        {
            IList<Packet> packets = null;

            SurveyPacketList surveyPacketList = null;
            if (CurrentAnswerList != null && CurrentAnswerList.ContainsKey(id))
            {
                CurrentAnswerList.TryGetValue(id, out surveyPacketList);
                if (surveyPacketList != null && surveyPacketList.PacketList != null && surveyPacketList.PacketList.Count > 0)
                {
                    packets = surveyPacketList.PacketList.Where(s => s.QuestionId == questionId).ToList();
                }
            }
            return packets;
        }

        /// <summary>
        /// Returns null for an unknown Guid.
        /// </summary>
        public SurveyPacketList GetSurveyPacketList(Guid id)
        {
            SurveyPacketList surveyPacketList = null;

            if (CurrentAnswerList != null && CurrentAnswerList.ContainsKey(id))
            {
                CurrentAnswerList.TryGetValue(id, out surveyPacketList);
            }
            return surveyPacketList;
        }

        /// <summary>
        /// Removing an unknown Guid does nothing.
        /// </summary>
        public void RemoveSurveyPacketList(Guid id)
        {
            if (CurrentAnswerList != null && CurrentAnswerList.ContainsKey(id))
            {
                CurrentAnswerList.Remove(id);
            }
        }

        /// <summary>
        /// Used if the eventid was not sent from device for any reason.
        /// </summary>
        /// <param name="surveyId"></param>
        /// <param name="locationId"></param>
        /// <returns></returns>
        public SurveyPacketList GetPendingSurveyPacketList(string surveyId, string locationId)
        {
            SurveyPacketList surveyPacketList = null;

            if (CurrentAnswerList != null)
            {
                // Takes the first Draft run for this survey and location in the dictionary's
                // enumeration order; locationId is compared as a string here, unlike the long used
                // in the survey and question keys.
                surveyPacketList = CurrentAnswerList.Values
                    .Where(s => s.SurveyId == surveyId && s.SurveyUploadStatus == UploadState.Draft &&
                    s.LocationId == locationId).FirstOrDefault();
            }
            return surveyPacketList;
        }

        /// <summary>
        /// Replaces or adds the run under id; CurrentAnswerList is used here without a null check.
        /// </summary>
        public void SetSurveyPacketList(Guid id, SurveyPacketList packetList)
        {
            if (CurrentAnswerList.ContainsKey(id))
            {
                CurrentAnswerList[id] = packetList;
            }
            else
            {
                CurrentAnswerList.Add(id, packetList);
            }
        }

        /// <summary>
        /// Does nothing when no run exists for id, so SetSurveyPacketList must be called first.
        /// </summary>
        public void SetPacket(Guid id, string surveyId, string questionId, Packet packet, bool addNew)
        {
            if (CurrentAnswerList.ContainsKey(id))
            {
                SurveyPacketList surveyPacketList;
                CurrentAnswerList.TryGetValue(id, out surveyPacketList);
                if (surveyPacketList != null)
                {
                    // Every stored packet takes the run's start time, overwriting whatever it
                    // carried.
                    packet.SurveyStartDateTime = surveyPacketList.SurveyStartDateTime;
                    // Contains and IndexOf use Packet.Equals, which matches on LocationId,
                    // SurveyId, QuestionId and the first non-null ProductId in the answers, so
                    // answering the same question and product again replaces the earlier packet in
                    // place; addNew true always appends instead.
                    if (surveyPacketList.PacketList != null && surveyPacketList.PacketList.Contains(packet) && !addNew)
                    {
                        var index = surveyPacketList.PacketList.IndexOf(packet);
                        surveyPacketList.PacketList[index] = packet;
                    }
                    else
                    {
                        surveyPacketList.PacketList.Add(packet);
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to SurveyPacketList.RemovePacketsForQuestion, which drops every packet with
        /// that QuestionId whatever its product; an unknown id or a null list does nothing.
        /// </summary>
        public void RemovePacketsForQuestion(Guid id, string surveyId, string questionId)
        {
            if (CurrentAnswerList.ContainsKey(id))
            {
                SurveyPacketList surveyPacketList;
                CurrentAnswerList.TryGetValue(id, out surveyPacketList);
                if (surveyPacketList != null)
                {
                    if (surveyPacketList.PacketList != null)
                    {
                        surveyPacketList.RemovePacketsForQuestion(questionId);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same survey and location key as the question cache; null if nothing is loaded.
        /// </summary>
        public Survey GetSurvey(string surveyId, long locationId)
        {
            Survey survey = null;
            var key = surveyId + locationId;
            if (CurrentSurveyList != null && CurrentSurveyList.ContainsKey(key))
            {
                CurrentSurveyList.TryGetValue(key, out survey);
            }
            return survey;
        }

        /// <summary>
        /// Replaces an existing entry or adds a new one, so repeated calls for one key keep only
        /// the latest survey.
        /// </summary>
        public void SetSurvey(string surveyId, long locationId, Survey survey)
        {
            var key = surveyId + locationId;
            if (CurrentSurveyList.ContainsKey(key))
            {
                CurrentSurveyList[key] = survey;
            }
            else
            {
                CurrentSurveyList.Add(key, survey);
            }
        }

        /// <summary>
        /// Unlike GetQuestionList, returns the whole wrapper, including SurveyId and SyncTopDate.
        /// </summary>
        public QuestionAnswersInitData GetQuestions(string surveyId, long locationId)
        {
            QuestionAnswersInitData questionCollection = null;
            var key = surveyId + locationId;
            if (CurrentQuestionList != null && CurrentQuestionList.ContainsKey(key))
            {
                CurrentQuestionList.TryGetValue(key, out questionCollection);
            }
            return questionCollection;
        }

        /// <summary>
        /// Loading questions here is what gives GetQuestionList, GetQuestionIndex,
        /// IsLastQuestionInSurvey and GetValidatedPicturesForSurvey data for this key.
        /// </summary>
        public void SetQuestions(string surveyId, long locationId, QuestionAnswersInitData questions)
        {
            var key = surveyId + locationId;
            if (CurrentQuestionList.ContainsKey(key))
            {
                CurrentQuestionList[key] = questions;
            }
            else
            {
                CurrentQuestionList.Add(key, questions);
            }
        }

        /// <summary>
        /// Leaves LastQuestionCollection and the answer runs untouched;
        /// RemoveCurrentSurveyQuestionIndex and RemoveSurveyPacketList clear those.
        /// </summary>
        public void RemoveSurveyAndQuestions(string surveyId, long locationId)
        {
            var key = surveyId + locationId;
            if (CurrentSurveyList != null && CurrentSurveyList.ContainsKey(key))
            {
                CurrentSurveyList.Remove(key);
            }
            if (CurrentQuestionList != null && CurrentQuestionList.ContainsKey(key))
            {
                CurrentQuestionList.Remove(key);
            }
        }

        /// <summary>
        /// Stores or overwrites the resume position later read by GetCurrentSurveyQuestionIndex.
        /// </summary>
        public void SetLastAnsweredQuestionIndex(string surveyId, long locationId, int questionIndex)
        {
            var key = surveyId + locationId;

            if (LastQuestionCollection.ContainsKey(key))
            {
                LastQuestionCollection[key] = questionIndex;
            }
            else
            {
                LastQuestionCollection.Add(key, questionIndex);
            }
        }

        /// <summary>
        /// Cleanup all surveys that are saved in history which have been successfully uploaded 
        /// (i.e., we don't delete packets that weren't uploaded - people need to be able to see them in the history screen
        /// and, if needed, retry to upload the packet.  However, we want to clean up old packets so that the list of packets
        /// on the home page doesn't become indefinitely long and cause memory issues.
        /// </summary>
        public void CleanupHistory()
        {
            // Keys are collected first and removed after the loop, because removing from a
            // Dictionary while enumerating it throws InvalidOperationException.
            IList<Guid> obsoleteItems = new List<Guid>();

            //delete items in session state that are older than 2 weeks
            if (CurrentAnswerList != null && CurrentAnswerList.Count > 0)
            {
                foreach (var kvp in CurrentAnswerList)
                {
                    var surveyPacketList = kvp.Value;

                    if (surveyPacketList != null)
                    {
                        // Only uploaded runs older than 14 days are removed. Runs not uploaded
                        // stay in the list so they can be seen and retried.
                        if ((DateTime.Now - surveyPacketList.CreateDateTime).TotalDays > 14 &&
                            surveyPacketList.SurveyUploadStatus == UploadState.Uploaded)
                        {
                            // Example: a run created 15 days ago with status Uploaded is removed,
                            // while one created 15 days ago still in Draft, or one uploaded 10
                            // days ago, stays; the age is DateTime.Now minus CreateDateTime.
                            obsoleteItems.Add(kvp.Key);
                        }

                    }
                }

                foreach (var obj in obsoleteItems)
                {
                    CurrentAnswerList.Remove(obj);
                }
            }
        }
    }
}

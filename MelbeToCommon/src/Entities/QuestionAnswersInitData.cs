/*
 * Groups one survey's questions with its sync-top date; UserSessionState caches one per survey and
 * location key.
 */
using MelbeTo.Common.Entities;
using System.Collections.Generic;

namespace MelbeTo.Common.Entities
{
    public class QuestionAnswersInitData : BaseEntity
    {
        public string SurveyId { get; set; }

        public string SyncTopDate { get; set; }

        public List<Question> QuestionList { get; set; }
    }
}

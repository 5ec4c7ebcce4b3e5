/*
 * A SQLite row recording one finished survey at a location; the database assigns ID when the row
 * is inserted.
 */
using System;
using SQLite;

namespace MelbeTo.Common.Entities
{
    public class CompletedSurvey:BaseEntity
    {
        public CompletedSurvey() { }

        [AutoIncrement, PrimaryKey]
        public int ID { get; set; }

        public virtual long SurveyID { get; set; }

        public virtual string SurveyName { get; set; }

        public virtual DateTime CompletionDate { get; set; }
       

        public virtual string LocationId { get; set; }
    }
}

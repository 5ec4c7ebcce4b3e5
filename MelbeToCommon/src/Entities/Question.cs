/*
 * Holds one survey question as read from JSON by Newtonsoft.Json. The class-level rule makes every
 * member mandatory and non-null, so a payload that lacks any key, or sends null for one, fails
 * deserialization with an exception. Only the properties marked AllowNull may carry null, though
 * their keys must still appear.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MelbeTo.Common.Entities
{
    /// <summary>
    /// Every JSON member must be present unless a property relaxes the rule.
    /// </summary>
    [JsonObject(ItemRequired = Required.Always)]
    public class Question
    {
        public string SurveyId { get; set; }

        public string QuestionId { get; set; }

        public string QuestionText { get; set; }

        public string AdditionalText { get; set; }

        public string InstructionText { get; set; }

        public int SortOrder { get; set; }

        public string FromDate { get; set; }

        public string ToDate { get; set; }

        /// <summary>
        /// Like the other unmarked value types, a null here is rejected rather than defaulted to
        /// zero, because the class rule forbids null.
        /// </summary>
        public long ParentQuestionId { get; set; }

        public bool ProductLevelQuestionFlag { get; set; }

        public bool DraftQuestionFlag { get; set; }

        public bool DisplayGroupQuestionFlag { get; set; }

        /// <summary>
        /// May arrive as null, which is skipped and leaves the flag false.
        /// </summary>
        [JsonProperty(PropertyName = "DefaultAnswerFlag", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool DefaultAnswerFlag { get; set; }

        [JsonProperty(PropertyName = "DefaultAnswerValue", Required = Required.AllowNull)]
        public string DefaultAnswerValue { get; set; }

        /// <summary>
        /// The key must appear, but a null leaves the date unset; the nullable type is what lets a
        /// null land here.
        /// </summary>
        [JsonProperty(PropertyName = "DefaultAnswerDate", Required = Required.AllowNull)]
        public DateTime? DefaultAnswerDate { get; set; }

        /// <summary>
        /// Same rule as DefaultAnswerDate: the key must be present, and a null stays null rather
        /// than becoming 0.
        /// </summary>
        [JsonProperty(PropertyName = "DefaultTagMasterId", Required = Required.AllowNull)]
        public int? DefaultTagMasterId { get; set; }

        public bool PersistResponseFlag { get; set; }

        public long AnswerTypeId { get; set; }

        public string AnswerTypeName { get; set; }

        public bool SelectManyFlag { get; set; }

        public bool DeleteFlag { get; set; }

        /// <summary>
        /// A missing RequirePicture is filled in as false; an explicit null stays null.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        [JsonProperty(PropertyName = "RequirePicture", Required = Required.AllowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool? RequirePicture { get; set; }

        /// <summary>
        /// Each list falls under the class rule, so its key must be sent and not be null; an empty
        /// array satisfies it and gives an empty list.
        /// </summary>
        public List<QuestionHasAnswer> AnswerList { get; set; }

        public List<QuestionHasProduct> ProductList { get; set; }

        public string ImageURL { get; set; }

        public List<QuestionHasImage> ImageList { get; set; }
    }
}

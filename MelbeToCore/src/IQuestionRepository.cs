using MelbeTo.Common.Entities;

namespace MelbeTo.Core
{
    /// <summary>
    /// Interface that pulls Question objects from the database
    /// </summary>
    public interface IQuestionRepository
    {
        /// <summary>
        /// Deletes Question container from the database
        /// </summary>
        void DeleteQuestions(long surveyId);

        /// <summary>
        /// Saves Question container to the database
        /// </summary>
        /// <param name="response"></param>
        /// <param name="type"></param>
        void SaveQuestions(QuestionAnswersInitData response, Common.JsonObjectType type);

        /// <summary>
        /// Gets the Question container from the database
        /// </summary>
        /// <param name="surveyId"></param>
        /// <returns></returns>
        QuestionAnswersInitData GetQuestions(string surveyId);


        /// <summary>
        /// Gets one question by its id.
        /// </summary>
        Question GetQuestion(long questionID);

    }
}

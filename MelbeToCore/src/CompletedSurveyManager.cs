/*
 * Lazily created single access point to the completed-survey repository, which the constructor
 * resolves from the MvvmCross container on the first Instance read, so the repository must be
 * registered before then. Every operation forwards to that repository, keyed by survey id and
 * location id. With no repository, writes do nothing and reads return null. Only single-survey
 * reads are serialized among themselves.
 */
using System.Collections.Generic;
using MvvmCross.Platform;
using MelbeTo.Common.Entities;

namespace MelbeTo.Core
{
    public sealed class CompletedSurveyManager
    {
        private readonly ICompletedSurveyRepository csRepository;
        static CompletedSurveyManager instance = null;
        static readonly object padlock = new object();
        static readonly object getCsPadlock = new object();

        private CompletedSurveyManager()
        {
            csRepository = Mvx.Resolve<ICompletedSurveyRepository>();
        }

        public static CompletedSurveyManager Instance
        {
            get
            {
                lock (padlock)
                {
                    // Creation happens inside the lock, so concurrent first reads still construct
                    // exactly one instance.
                    return instance ?? (instance = new CompletedSurveyManager());
                }
            }
        }

        public void DeleteCompletedSurvey(long surveyId, string locationId)
        {
            if (csRepository != null)
            {
                csRepository.DeleteCompletedSurvey(surveyId, locationId);
            }
        }

        public IDictionary<long, CompletedSurvey> GetCompletedSurveys(string locationId)
        {
            if (csRepository != null)
            {
                return csRepository.GetCompletedSurveys(locationId);
            }

            return null;
        }
        public CompletedSurvey GetCompletedSurvey(long surveyId, string locationId)
        {
            // This lock is separate from padlock, so a slow repository read never blocks Instance
            // access.
            lock (getCsPadlock)
            {
                if (csRepository != null)
                {
                    return csRepository.GetCompletedSurvey(surveyId, locationId);
                }

                return null;
            }
        }

        public void SaveCompletedSurvey(CompletedSurvey surveyObject)
        {
            if (csRepository != null)
            {
                csRepository.SaveCompletedSurvey(surveyObject);
            }
        }

    }
}

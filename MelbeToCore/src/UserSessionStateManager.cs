/*
 * Lazily created single access point to the user-session-state repository, resolved from the
 * MvvmCross container when Instance is first read. Delete, get and save forward to that
 * repository, doing nothing or returning null when it is absent. Only saves are serialized, under
 * their own lock, with the JsonObjectType passed through unchanged. CheckforPendingSurveys
 * bypasses the repository and inspects the answers held in the current app context's session
 * state.
 */
using System.Linq;
using MvvmCross.Platform;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;

namespace MelbeTo.Core
{
    public sealed class UserSessionStateManager
    {
        private readonly IUserSessionStateRepository ustRepository;
        static UserSessionStateManager instance = null;
        static readonly object padlock = new object();
        static readonly object savePadLock = new object();

        private UserSessionStateManager()
        {
            ustRepository = Mvx.Resolve<IUserSessionStateRepository>();
        }

        public static UserSessionStateManager Instance
        {
            get
            {
                lock (padlock)
                {
                    // Built inside the lock, so racing first reads share one instance.
                    return instance ?? (instance = new UserSessionStateManager());
                }
            }
        }

        public void DeleteUserSessionState(UserSessionState userSessionState)
        {
            if (ustRepository != null)
            {
                ustRepository.DeleteUserSessionState(userSessionState);
            }
        }

        public UserSessionState GetUserSessionState(string userId)
        {
            if (ustRepository != null)
            {
                return ustRepository.GetUserSessionState(userId);
            }
            return null;
        }

        public void SaveUserSessionState(UserSessionState response, JsonObjectType type)
        {
            // Serializes saves across threads; reads and deletes take no lock and may run
            // alongside a save.
            lock (savePadLock)
            {
                if (ustRepository != null)
                {
                    ustRepository.SaveUserSessionState(response, type);
                }
            }


        }
        public bool CheckforPendingSurveys()
        {

            // Pending means any answer whose status is neither Uploaded nor Draft; an empty answer list
            // gives false. Throws if the context or its session state is null.
            var surveyList = AppContext.GetAppContext().UserSessionState.CurrentAnswerList.Values.Where(x => x.SurveyUploadStatus != UploadState.Uploaded && x.SurveyUploadStatus != UploadState.Draft).ToList();
            // A single pending answer is enough to return true.
            if (surveyList.Count > 0)
            {
                return true;
            }
            else
            {
                return false;

            }
        }

    }
}

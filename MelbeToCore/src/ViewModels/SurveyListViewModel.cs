/*
 * Builds the list of surveys a signed-in user can run at the current location and starts a new or
 * pending survey from it. Init, reached through InitFromBundle, redirects to location selection or
 * signs out when context is missing. Otherwise it turns the repository's UserSurveyDetails into
 * SurveyVO display items, marks those completed today and sorts them. ChooseSurvey relies on the
 * _surveyList that Init stored, plus the shared AppContext session, to find or create a draft
 * packet before navigating to the question screen. Start runs a location watcher that writes one
 * position fix into AppContext for packets created later.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Platform;
using MvvmCross.Platform;
using MelbeTo.Common.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MelbeTo.Core.Services;
using MvvmCross.Plugins.Location;
using MelbeTo.Core.Repositories;
using MelbeTo.Core.Helpers;
using MelbeTo.Common;
using Microsoft.AppCenter.Crashes;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.ViewModels
{
    public class SurveyListViewModel : BaseViewModel
    {
        IUserSurveyRepository _userSurveyRepository;
        ILocationService _locationService;
        protected IMvxLocationWatcher _watcher;

        public IList<SurveyVO> SurveyVOList
        {
            get { return _surveyVOList; }
            set
            {
                _surveyVOList = value;
                RaisePropertyChanged(() => SurveyVOList);
            }
        }

        public IList<UserSurveyDetails> SurveyList
        {
            get { return _surveyList; }
            set
            {
                _surveyList = value;
                RaisePropertyChanged(() => SurveyList);
            }
        }

        private IList<SurveyVO> _surveyVOList;
        private IList<UserSurveyDetails> _surveyList;

        private MvxCommand<SurveyVO> _chooseSurveyCommand;

        private MvxCommand _showLocationListCommand, _showLocationAccountCommand;

        public SurveyListViewModel()
        {
            MvxTrace.Trace("SurveyListViewModel()");

            _userSurveyRepository = Mvx.Resolve<IUserSurveyRepository>();
            _locationService = Mvx.Resolve<ILocationService>();
            _watcher = Mvx.Resolve<IMvxLocationWatcher>();
        }

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);

            Init();
        }

        public void Init()
        {
            try
            {
                // No hierarchy settings, or a LocationId of 0, means no location is chosen yet, so
                // the list isn't built and the user is sent to pick one.
                if (AppContext.GetAppContext().HierarchySettings == null || (LocationId == 0))
                {                    
                    ChooseLocationView();
                    return;
                }
            


                // A missing user or user id ends the session instead of loading surveys.
                if (AppContext.GetAppContext().UserSettings == null || AppContext.GetAppContext().UserSettings.UserId == null)
                {
                    SignOut();
                    return;
                }

                SurveyVOList = new List<SurveyVO>();


                // Written to the field, not the property, so no change is raised for SurveyList.
                // ChooseSurvey later searches this list.
                _surveyList = _userSurveyRepository.GetSurveys(AppContext.GetAppContext().UserSettings.UserId, AppContext.GetAppContext().HierarchySettings);                

                if (_surveyList != null)
                {
                    // Completed surveys for this location, keyed by survey id.
                    IDictionary<long, CompletedSurvey> completedSurveys = CompletedSurveyManager.Instance.GetCompletedSurveys(LocationId.ToString());

                    foreach (var userSurvey in _surveyList)
                    {
                        if (userSurvey == null)
                        {
                            continue;
                        }

                        //converting UserSurveyDetails to SurveyVO
                        var surveyInfo = new SurveyVO()
                        {
                            SurveyId = userSurvey.SurveyId.ToString(),
                            Name = userSurvey.SurveyName,
                            SortOrder = userSurvey.SortOrder
                        };

                        CompletedSurvey cSurvey = null;

                        if (completedSurveys != null)
                        {
                            if (completedSurveys.ContainsKey(userSurvey.SurveyId))
                            {
                                cSurvey = completedSurveys[userSurvey.SurveyId];
                            }
                        }

                        if (cSurvey != null)
                        {
                            surveyInfo.LastCompletedDate = cSurvey.CompletionDate;

                            // Only a completion dated today gets the done colour and icon; older
                            // completions just carry their date.
                            if (surveyInfo.LastCompletedDate.Date == DateTime.Today)
                            {
                                surveyInfo.LeftMarginViewColor = MelbeTo.Core.Helpers.Color.SurveyListBg;
                                surveyInfo.SurveyImage = "res:surveys_done_icon";
                            }
                        }

                        SurveyVOList.Add(surveyInfo);
                    }
                }

                // Sorted by LastCompletedDate ascending, so a survey finished yesterday comes
                // before one finished today, then by SortOrder and then Name for equal dates.
                // Assigning the property raises one change for the finished list.
                SurveyVOList = SurveyVOList.OrderBy(s => s.LastCompletedDate).ThenBy(p => p.SortOrder).ThenBy(b => b.Name).ToList();
            }
            catch (Exception exc)
            {
                // The failure is reported to App Center with a Critical severity property and then
                // rethrown to the caller.
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("Sevirity", "Critical");
                Crashes.TrackError(exc, properties);
                throw exc;
            }
        }

        public override void Start()
        {
            base.Start();
            // The watcher starts only when location services are on and it isn't already running,
            // so repeated Start calls don't stack watchers.
            if (_locationService.IsLocationServicesEnabled())
            {
                if (!_watcher.Started)
                {
                    _watcher.Start(new MvxLocationOptions(), OnLocation, OnError);
                }
            }
        }

        protected void OnError(MvxLocationError obj)
        {
            // Errors are only traced; the stored coordinates stay as they were.
            MvxTrace.Trace(obj.Code.ToString());
        }

        protected void OnLocation(MvxGeoLocation location)
        {
            AppContext.GetAppContext().Lng = location.Coordinates.Longitude;
            AppContext.GetAppContext().Lat = location.Coordinates.Latitude;

            // Stopping after the first fix means each Start records one position, which packets
            // created later use.
            _watcher.Stop();
        }

        public ICommand ChooseSurveyCommand
        {
            get
            {
                // Each command is created on first access and reused afterwards.
                _chooseSurveyCommand = _chooseSurveyCommand ?? new MvxCommand<SurveyVO>(ChooseSurvey);
                return _chooseSurveyCommand;
            }
        }

        public ICommand ShowLocationListCommand
        {
            get
            {
                _showLocationListCommand = _showLocationListCommand ?? new MvxCommand(ChooseLocView);
                return _showLocationListCommand;
            }
        }

        public ICommand ShowLocationAccountCommand
        {
            get
            {
                _showLocationAccountCommand = _showLocationAccountCommand ?? new MvxCommand(ChooseLocAccount);
                return _showLocationAccountCommand;
            }
        }

        void ChooseLocView()
        {
            ChooseLocationView();
        }

        void ChooseLocAccount()
        {
            ShowViewModel<LocationAccountViewModel>();
        }

        void ChooseSurvey(SurveyVO userSurvey)
        {
            // Items without a survey id are ignored, and a missing location sends the user to
            // choose one first.
            if (userSurvey == null || string.IsNullOrEmpty(userSurvey.SurveyId))
            {
                return;
            }

            if (LocationId == 0)
            {
                ChooseLocationView();
                return;
            }

            var surveyId = userSurvey.SurveyId ?? "";

            // Matched by comparing the string form of the numeric id with the display item's
            // SurveyId.
            UserSurveyDetails selectedSurvey = _surveyList.FirstOrDefault(s => s.SurveyId.ToString() == userSurvey.SurveyId);
            var surveyTobeConverted = this.ConvertToSurvey(selectedSurvey);
            
            UserSessionState userSessionState = AppContext.GetAppContext().UserSessionState;
            userSessionState.LastSurveyId = surveyId;
            // A pending packet for this survey and location is reused as it is; a new draft is
            // built below only when none exists.
            var surveyPacket = userSessionState.GetPendingSurveyPacketList(surveyId, LocationId.ToString());

            var questionData = userSessionState.GetQuestions(surveyId, LocationId);

            if (surveyPacket == null)
            {
                surveyPacket = new SurveyPacketList();
                surveyPacket.SurveyId = surveyId;
                surveyPacket.SurveyName = userSurvey.Name;
                // The start time is stored as text with millisecond precision, while
                // CreateDateTime keeps the DateTime value.
                surveyPacket.SurveyStartDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                surveyPacket.CreateDateTime = DateTime.Now;
                surveyPacket.SurveyUploadStatus = UploadState.Draft;
                // The coordinates are whatever OnLocation last wrote into AppContext.
                surveyPacket.Latitude = AppContext.GetAppContext().Lat.ToString();
                surveyPacket.Longitude = AppContext.GetAppContext().Lng.ToString();

                //Assigning Location
                surveyPacket.LocationId = LocationId.ToString();
                surveyPacket.LocationName = LocationName;

                surveyPacket.TerritoryId = TerritoryId.ToString();
                surveyPacket.TerritoryName = TerritoryName;


                surveyPacket.CompanyId = CompanyId.ToString();
                surveyPacket.CompanyName = CompanyName;

                surveyPacket.DivisionId = DivisionId.ToString();
                surveyPacket.DivisionName = DivisionName;

                surveyPacket.TeamId = TeamId.ToString();
                surveyPacket.TeamName = TeamName;


                // Questions cached in the session for this survey and location are reused;
                // otherwise they are built from the selected survey's details and cached.
                if (questionData == null)
                {
                    questionData = ConvertToQuestionList(selectedSurvey);
                    userSessionState.SetQuestions(surveyId, LocationId, questionData);
                }

                if (questionData != null)
                {
                    // Only top-level questions count, those with ParentQuestionId 0. Example: 5
                    // questions, 2 of which are children of others, give 3.
                    surveyPacket.NumberOfQuestions = questionData.QuestionList.Where(x => x.ParentQuestionId == 0).ToList().Count;
                }

                // The new packet and its Survey are registered in the session before the session
                // is saved below.
                userSessionState.SetSurveyPacketList(surveyPacket.Id, surveyPacket);
                userSessionState.SetSurvey(surveyId, LocationId, surveyTobeConverted);
            }

            // Saved whether the packet was new or reused, so LastSurveyId is persisted either way.
            AppContext.GetAppContext().SaveUserSession();

            // The question screen receives the survey id and the packet's Id as navigation
            // parameters.
            ShowViewModel<BaseQuestionViewModel>(new
            {
                stringSurveyId = surveyTobeConverted.SurveyID.ToString(),
                id = surveyPacket.Id
            });
        }

        private Survey ConvertToSurvey(UserSurveyDetails userSurvey)
        {
            // FromDate and ToDate are turned into strings with their default ToString.
            Survey survey = new Survey()
            {
                SurveyID = userSurvey.SurveyId,
                SurveyName = userSurvey.SurveyName,
                FromDate = userSurvey.FromDate.ToString(),
                ToDate = userSurvey.ToDate.ToString()
            };

            return survey;
        }

        private QuestionAnswersInitData ConvertToQuestionList(UserSurveyDetails userSurvey)
        {
            // SyncTopDate is taken from the survey's ToDate, and the survey's Questions collection
            // is handed over as the question list.
            QuestionAnswersInitData questions = new QuestionAnswersInitData
            {
                SurveyId = userSurvey.SurveyId.ToString(),
                SyncTopDate = userSurvey.ToDate.ToString(),
                QuestionList = userSurvey.Questions

            };

            return questions;
        }
    }
}

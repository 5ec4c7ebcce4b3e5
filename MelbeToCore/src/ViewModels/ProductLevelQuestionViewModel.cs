/*
 * Exposes a bindable survey list and a command that takes a survey id. Setting SurveyList raises a
 * change notification so that bound views refresh.
 */
using System.Collections.Generic;
using MvvmCross.Platform.Platform;
using MelbeTo.Core.Repositories;
using MelbeTo.Core.Services;
using MelbeTo.Common.Entities;
using MvvmCross.Core.ViewModels;
using System.Windows.Input;


namespace MelbeTo.Core.ViewModels
{
    public class ProductLevelQuestionViewModel : BaseViewModel
    {
        public IList<Survey> SurveyList
        {
            get { return _surveyList; }
            set
            {
                _surveyList = value;
                RaisePropertyChanged(() => SurveyList);
            }
        }

        private IList<Survey> _surveyList;
        
        private MvxCommand<long> _chooseSurveyCommand;

        public ProductLevelQuestionViewModel(ICompletedSurveyRepository completedSurveyRepo)
        {
            MvxTrace.Trace("SurveyListViewModel()");
        }

        public void Init()
        {
        }

        public ICommand ChooseSurveyCommand
        {
            get
            {
                // The command is created on first access, and the same instance is returned on
                // every later access.
                _chooseSurveyCommand = _chooseSurveyCommand ?? new MvxCommand<long>(ChooseSurvey);
                return _chooseSurveyCommand;
            }
        }

        void ChooseSurvey(long surveyId)
        {
        }
    }
}

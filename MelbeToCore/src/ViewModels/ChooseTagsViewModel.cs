/*
 * Leads the user through division, team and territory tags for the current location
 * (UserLocation.TagList), where each level is narrowed by the ids chosen above it. At each level
 * the options are gathered; exactly one option is chosen automatically and the next level is
 * built, two or more are put in Items for the user to pick through ChooseTagCommand, and none
 * raises an alert and returns to location selection. _tagType tracks the level being shown.
 * Choosing a territory loads the authorized products for the hierarchy when that feature is
 * visible, then opens the survey list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using MelbeTo.Core.Helpers;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Location;
using AppContext = MelbeTo.Core.Helpers.AppContext;
using MvvmCross.Platform.Platform;
using MelbeTo.Common.Entities;
using MelbeTo.Common;
using System.Linq;

namespace MelbeTo.Core.ViewModels
{
    public class ChooseTagsViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only by SetAuthorizedItems to fetch the user's products.
        /// </summary>
        IUserProductRepository _userProductRepository;

        /// <summary>
        /// The level being chosen; Init sets it, and the build methods move it down as choices are
        /// made.
        /// </summary>
        private string _tagType = TagType.DIVISION;

        public ChooseTagsViewModel()
        {
            MvxTrace.Trace("ChooseTagsViewModel()");

            _userProductRepository = Mvx.Resolve<IUserProductRepository>();

        }

        /// <summary>
        /// Must be called with a TagType value to build the first list; the constructor alone
        /// leaves Items null.
        /// </summary>
        public void Init(string tagType)
        {
            _tagType = tagType;
            BuildTagList();
        }


        IList<UserLocationHasTag> _items;
        public IList<UserLocationHasTag> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged(() => Items);

            }
        }

        private string _selectTag;
        public string SelectTag
        {
            get { return _selectTag; }
            set
            {
                _selectTag = value;
                RaisePropertyChanged(() => SelectTag);
            }
        }

        private MvxCommand<UserLocationHasTag> _chooseTagCommand;
        public ICommand ChooseTagCommand
        {
            get
            {
                // Created on first access and reused afterwards, so bindings share one command
                // instance.
                _chooseTagCommand = _chooseTagCommand ?? new MvxCommand<UserLocationHasTag>(ChooseTag);
                return _chooseTagCommand;
            }
        }

        private MvxCommand _showLocationListCommand;
        public ICommand ShowLocationListCommand
        {
            get
            {
                _showLocationListCommand = _showLocationListCommand ?? new MvxCommand(ChooseLocView);
                return _showLocationListCommand;
            }
        }

        void ChooseLocView()
        {
            ChooseLocationView();
        }

        /// <summary>
        /// Division and team choices store the tag and build the next level, then return. A
        /// territory choice stores it and opens the surveys. A company tag or a null argument falls
        /// through to the location check below.
        /// </summary>
        void ChooseTag(UserLocationHasTag userTag)
        {
            if (userTag != null)
            {
                switch (userTag.TagType)
                {
                    case TagType.COMPANY:
                        CompanyId = userTag.TagId;
                        CompanyName = userTag.TagName;
                        break;
                    case TagType.DIVISION:
                        DivisionId = userTag.TagId;
                        DivisionName = userTag.TagName;
                        _tagType = TagType.TEAM;
                        BuildTeamList();
                        return;
                    case TagType.TEAM:
                        TeamId = userTag.TagId;
                        TeamName = userTag.TagName;
                        _tagType = TagType.TERRITORY;
                        BuildTerritoryList();
                        return;
                    case TagType.TERRITORY:
                        TerritoryId = userTag.TagId;
                        TerritoryName = userTag.TagName;
                        SetAuthorizedItems();
                        ShowSurveyList();
                        return;
                }
            }
            // Surveys open only when a location name is set; otherwise the alert asks the user to
            // pick a location.
            if (LocationName != null && !LocationName.Equals(""))
            {
                SetAuthorizedItems();
                ShowSurveyList();
            }
            else
            {
                AlertMessage = "Please select a location before clicking start";
                AlertLevel = AlertLevel.Information;
                AlertVisible = true;
            }


        }

        /// <summary>
        /// Starting at division clears team and territory, so an earlier choice cannot leak into
        /// the new walk. A level is built only while its id is still 0; for example Init with TEAM
        /// when TeamId is already set builds nothing.
        /// </summary>
        void BuildTagList()
        {
            if (_tagType.Equals(TagType.DIVISION))
            {
                DivisionId = 0;
                DivisionName = String.Empty;
                TeamId = 0;
                TeamName = String.Empty;
                TerritoryId = 0;
                TerritoryName = String.Empty;
            }

            if (DivisionId == 0 && _tagType.Equals(TagType.DIVISION))
                BuildDivisionList();
            else if (TeamId == 0 && _tagType.Equals(TagType.TEAM))
                BuildTeamList();
            else if (TerritoryId == 0 && _tagType.Equals(TagType.TERRITORY))
                BuildTerritoryList();

        }

        /// <summary>
        /// Takes at most one division per tag list, skipping tags already collected, so repeated
        /// divisions across lists are listed once.
        /// </summary>
        void BuildDivisionList()
        {
            SelectTag = "Select a Division";
            IList<UserLocationHasTag> newItems = new List<UserLocationHasTag>();
            foreach (UserLocationHasTagList tagList in UserLocation.TagList)
            {
                UserLocationHasTag div = tagList.Tags.FirstOrDefault(s => s.TagType.Equals(TagType.DIVISION) && !newItems.Contains(s));
                if (div != null)
                {
                    newItems.Add(div);
                }
                //get company while iterating
                if (CompanyId == 0)
                {
                    // CompanyId is filled only while it is still 0, so it comes from the first
                    // tag list that has a COMPANY tag.
                    UserLocationHasTag com = tagList.Tags.FirstOrDefault(s => s.TagType.Equals(TagType.COMPANY) && !newItems.Contains(s));
                    if (com != null)
                    {
                        CompanyId = com.TagId;
                        CompanyName = com.TagName;
                    }
                }
            }

            // A single division skips straight to the team level. Zero divisions alerts and
            // returns to location selection.
            if (newItems.Count <= 1)
            {
                UserLocationHasTag div = newItems.FirstOrDefault();
                if (div != null)
                {
                    DivisionId = div.TagId;
                    DivisionName = div.TagName;
                    _tagType = TagType.TEAM;
                    BuildTeamList();
                }
                else
                {
                    AlertMessage = "No valid divisons for this location.  Please refresh your data";
                    AlertLevel = AlertLevel.Information;
                    AlertVisible = true;
                    ChooseLocationView();
                }
            }
            else
            {
                Items = newItems;
            }
        }

        /// <summary>
        /// Only tag lists that contain the chosen division add a team, at most one per list and
        /// without repeats.
        /// </summary>
        void BuildTeamList()
        {
            SelectTag = "Select a Team";
            IList<UserLocationHasTag> newItems = new List<UserLocationHasTag>();

            foreach (UserLocationHasTagList tagList in UserLocation.TagList)
            {
                UserLocationHasTag div = tagList.Tags.FirstOrDefault(s => s.TagType.Equals(TagType.DIVISION) && s.TagId == DivisionId);
                if (div != null)
                {
                    UserLocationHasTag team = tagList.Tags.FirstOrDefault(s => s.TagType.Equals(TagType.TEAM) && !newItems.Contains(s));
                    if (team != null)
                    {
                        newItems.Add(team);
                    }
                }
            }
            // One team is chosen automatically and the flow moves on to territories; none alerts
            // and returns to location selection.
            if (newItems.Count <= 1)
            {
                UserLocationHasTag team = newItems.FirstOrDefault();
                if (team != null)
                {
                    TeamId = team.TagId;
                    TeamName = team.TagName;
                    _tagType = TagType.TERRITORY;
                    BuildTerritoryList();
                }
                else
                {
                    AlertMessage = "No valid teams for this location.  Please refresh your data";
                    AlertLevel = AlertLevel.Information;
                    AlertVisible = true;
                    ChooseLocationView();
                }
            }
            else
            {
                Items = newItems;
            }
        }

        /// <summary>
        /// A tag list adds a territory only when it contains both the chosen division and the
        /// chosen team.
        /// </summary>
        void BuildTerritoryList()
        {
            SelectTag = "Select a Territory";
            IList<UserLocationHasTag> newItems = new List<UserLocationHasTag>();

            foreach (UserLocationHasTagList tagList in UserLocation.TagList)
            {
                if (tagList.Tags.FirstOrDefault(s => s.TagType.Equals(TagType.DIVISION) && s.TagId == DivisionId) != null)
                {
                    if (tagList.Tags.FirstOrDefault(s => s.TagType.Equals(TagType.TEAM) && s.TagId == TeamId) != null)
                    {
                        UserLocationHasTag territory = tagList.Tags.FirstOrDefault(s => s.TagType.Equals(TagType.TERRITORY) && !newItems.Contains(s));
                        if (territory != null)
                        {
                            newItems.Add(territory);
                        }
                    }
                }
            }
            // No territories alerts and returns; exactly one is chosen and the surveys open
            // without asking the user.
            if (newItems.Count <= 1)
            {
                if (newItems.Count == 0)
                {
                    AlertMessage = "No valid teams for this location.  Please refresh your data";
                    AlertLevel = AlertLevel.Information;
                    AlertVisible = true;
                    ChooseLocationView();
                }
                else
                {
                    UserLocationHasTag territory = newItems.First();
                    if (territory != null)
                    {
                        TerritoryId = territory.TagId;
                        TerritoryName = territory.TagName;
                        SetAuthorizedItems();
                        ShowSurveyList();
                    }
                    else
                    {
                        AlertMessage = "No valid teams for this location.  Please refresh your data";
                        AlertLevel = AlertLevel.Information;
                        AlertVisible = true;
                        ChooseLocationView();
                    }
                }
            }
            else
            {
                Items = newItems;
            }
        }

        /// <summary>
        /// Replaces the app-wide product map, keyed by ProductId as a string. Duplicate product ids
        /// would make ToDictionary throw.
        /// </summary>
        void SetAuthorizedItems()
        {
            if (IsAuthorizedItemsVisible)
            {
                AppContext.GetAppContext().AuthorizedItemsForLocation = _userProductRepository.GetProducts(AppContext.GetAppContext().UserSettings.UserId, AppContext.GetAppContext().HierarchySettings)
               .ToDictionary(x => x.ProductId.ToString(), x => x);
            }
        }
    }
}

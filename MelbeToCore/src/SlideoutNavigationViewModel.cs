/*
 * Holds a menu view model and a top view model whose type name arrives in the navigation bundle.
 * InitFromBundle keeps the bundle and name and sets a new MenuViewModel. On Android alone it also
 * builds, initializes and starts the top view model by reflection. ShowMenuForAndroid then
 * navigates to the menu and to that stored type.
 */
using System;
using Acr.DeviceInfo;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Core
{
	public class SlideoutNavigationViewModel : BaseViewModel
	{
        MvxViewModel menuViewModel;
        public MvxViewModel MenuViewModel
        {
            get { return menuViewModel; }
            set { menuViewModel = value; RaisePropertyChanged(nameof(MenuViewModel)); }
        }

        MvxViewModel _topViewModel;
        public MvxViewModel TopViewModel
        {
            get
            {
                return _topViewModel;
            }
            set
            {
                _topViewModel = value;
                RaisePropertyChanged(nameof(TopViewModel));
            }
        }


        IMvxBundle _parameters;
        string _typeName;
        protected override void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);
            // Key "0" must be present, because a missing key makes the dictionary indexer throw.
            var typeName = parameters.Data["0"];
            _parameters = parameters;
            _typeName = typeName;
            if (Acr.DeviceInfo.DeviceInfo.Hardware.OS == OperatingSystemType.Android)
            {
                // Type.GetType yields null for an unresolvable name, making CreateInstance throw,
                // and the type needs a public parameterless constructor.
                MvxViewModel topViewModel = (MvxViewModel)Activator.CreateInstance(Type.GetType(typeName));
                topViewModel.Init(parameters);
                topViewModel.Start();
                TopViewModel = topViewModel;
            }
           MenuViewModel = new MenuViewModel();
        }

        public void ShowMenuForAndroid()
        {
            ShowViewModel<MenuViewModel>();
            ShowViewModel(Type.GetType(_typeName));
        }
    }
}

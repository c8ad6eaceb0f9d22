using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using FenvoVex.Controls;
using FenvoVex.Controls.TimeSwitch;
using FenvoVex.Services;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Core.Carousel;
using Syncfusion.Maui.TabView;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplianceOverviewPage : BaseContentPage
    {
        private readonly double _contentTabViewHeight = DeviceDisplay.MainDisplayInfo.Height - 450;
        private bool _currentPosition = true;
        public ApplianceOverviewPage()
        {
            InitializeComponent();
#if ANDROID
            if (DeviceInfo.Platform == DevicePlatform.Android) EnableSafeArea();
#endif
            var appliances = new DeviceAppliance(App.Container.GetRequiredService<IApplianceState>().Appliances, true);
            BindingContext = appliances;
            SetTabView();
            if (appliances.HasModules) FindHotWater(appliances);
            else CnvHotWaterInfo.Children.Clear();
        }

        private static void FindHotWater(DeviceAppliance appliances)
        {
            if (appliances.HotWater.Available)
                appliances.Modules.Add(appliances.HotWater);
#if DEBUG
            if (appliances.Modules.Count == 0)
                appliances.Modules.Add(appliances.HotWater with
                {
                    Name = "Hot Water",
                    State = new ModuleState()
                    {
                        Status = new Status()
                        {
                            ProgramMode = ProgramMode.Normal
                        }
                    }
                });
#endif
        }

        private void SetTabView()
        {
            try
            {
                CircularProgress.UpdateUI();
                CircularProgress.PointerThicknessRatio = 0.3;
                CircularProgress.Stroke = 20;
                var infoSelectionTabIndex =
                    JsonConvert.DeserializeObject<int>(
                        Preferences.Get(PreferenceValues.InformationTab, "0"));
                TbvInformationSelection.SelectedIndex = infoSelectionTabIndex;
                SetContentHeight(infoSelectionTabIndex);
                if (infoSelectionTabIndex == 0) CnvTemperatureChart.Height = _contentTabViewHeight - 70;
                else CnvTemperatureChart.Height = _contentTabViewHeight - 110;
                CircularProgress.TranslationY = 80;
            }
            catch (Exception e)
            {
                Extensions.TrackExceptionDetails(e);
                LogUnknown(e);
            }
        }

        private void SetContentHeight(int infoSelectionTabIndex)
        {
            if (infoSelectionTabIndex == 0)
            {
                Observable.Timer(TimeSpan.FromMilliseconds(100), new SynchronizationContextScheduler(SynchronizationContext.Current!))
                    .Take(1)
                    .Subscribe(_ =>
                    {
                        CircularProgress.TranslationY = 70;
                        CnvTemperatureChart.IsVisible = true;
                        CnvSytemTabView.HeightRequest = _contentTabViewHeight - 110;
                    });
            }
            else
            {
                CnvSytemTabView.HeightRequest = _contentTabViewHeight;
                CnvTemperatureChart.IsVisible = false;
            }
        }

        private void AddProgram_OnClick(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new ProgramListPage(BindingContext as DeviceAppliance), false);
        }

        //Touch Event on Throttle
        private async void ThrottleContainer_OnPointerPressed(object sender, TouchEventArgs e)
        {
            if (e.Touches[0].X is < 0 or > 250) return;
            var progress = (double)Math.Round(e.Touches[0].X / 250 * 10, 0);
            await Animate(progress);
            button.Text = progress.ToString();
        }

        private void CardSwipeControl_OnCurrentItemChanged(object sender, EventArgs<CarouselItem> e)
        {
            if (int.TryParse(((ApplianceCard)e.Value.DataTemplate.CreateContent()).Number, out var position)
                && (position == 0) != _currentPosition)
            {
                _currentPosition = position == 0;
                if (_currentPosition)
                {
                    CircularProgress.PreferredModule = null;
                }
            }
        }

        private void TbvInformationSelection_SelectionChanged(object sender, TabSelectionChangedEventArgs e)
        {
            Preferences.Default.Set(PreferenceValues.InformationTab, JsonConvert.SerializeObject(e.NewIndex));
            SetContentHeight(e.NewIndex);
        }

        private void ButtonEdit_OnSwitchChanged(object sender, EventArgs e)
        {
            var imageRotateAnimation = new Animation(v => Button.Rotation = v, 0, 180);
            if (sender is not SfSwitch state) return;
            if (state.IsOn == true)
            {
                imageRotateAnimation.Commit(Button, "spin", 16, 500, Easing.Linear);
            }
            else
            {
                var imageRotateAnimationReverse = new Animation(v => Button.Rotation = v, 180, 0);
                imageRotateAnimationReverse.Commit(Button, "spin", 16, 500, Easing.Linear);
            }
        }

        private void CardSwipeControl_OnSingleTap(object sender, ApplianceCard? applianceCard)
        {
            if (applianceCard != null && (BindingContext as DeviceAppliance)?.PreferredModule == null &&
                applianceCard.IconPath.Contains("heating"))
            {
                (BindingContext as DeviceAppliance)!.PreferredModule = applianceCard.Name;
            }
        }
    }
}

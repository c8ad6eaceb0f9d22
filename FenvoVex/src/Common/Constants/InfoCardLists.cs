/*
 * Builds the fixed sets of help and onboarding cards, each a list of InfoCard objects whose title
 * and text come from LanguageResources and whose picture is named by an ImageSource string. Every
 * list is created once by a static property initializer when the class is first used, so the
 * resource strings are read at that moment and not again. Each getter then returns that same List
 * instance on every call, so a caller that adds, removes or edits a card changes what every later
 * caller sees.
 */
using FenvoVex.Model;
using FenvoVex.Resx;
using System.Collections.Generic;

namespace FenvoVex.Common.Constants
{
    /// <summary>
    /// Holds only get-only static properties; nothing here takes arguments or builds cards on
    /// demand.
    /// </summary>
    public static class InfoCardLists
    {
        /// <summary>
        /// Four intro cards, one per IntroCard1 to IntroCard4 resource pair, and readers get them
        /// in that order.
        /// </summary>
        public static List<InfoCard> IntroCards { get; } = new List<InfoCard>()
        {
            new InfoCard { CardTitle = LanguageResources.IntroCard1Title, CardText = LanguageResources.IntroCard1Detail,  ImageSource = "gr_smart" },
            new InfoCard { CardTitle = LanguageResources.IntroCard2Title, CardText = LanguageResources.IntroCard2Detail,  ImageSource = "gr_share" },
            new InfoCard { CardTitle = LanguageResources.IntroCard3Title, CardText = LanguageResources.IntroCard3Detail, ImageSource = "gr_comfort" },
            new InfoCard { CardTitle = LanguageResources.IntroCard4Title, CardText = LanguageResources.IntroCard4Detail,  ImageSource = "gr_energy" },
        };
        public static List<InfoCard> EnergyUsageReportCards { get; } = new List<InfoCard>()
        {
            new InfoCard { CardTitle = LanguageResources.EnergyUsageHelpTitle, CardText = LanguageResources.EnergyUsageHelpDetail, ImageSource = "gr_energy" }
        };

        /// <summary>
        /// Three steps kept in Step1 to Step3 order, each with its own picture name.
        /// </summary>
        public static List<InfoCard> AddHubInfoCards { get; } = new List<InfoCard>()
        {
            new InfoCard { CardTitle = LanguageResources.AddHubStep1Title, CardText = LanguageResources.AddHubStep1Detail, ImageSource = "gr_location" },
            new InfoCard { CardTitle = LanguageResources.AddHubStep2Title, CardText = LanguageResources.AddHubStep2Detail, ImageSource = "gr_qrfind" },
            new InfoCard { CardTitle = LanguageResources.AddHubStep3Title, CardText = LanguageResources.AddHubStep3Detail, ImageSource = "gr_plug" },
        };

        public static List<InfoCard> EditHubNetworkInfoCards { get; } = new List<InfoCard>()
        {
            new InfoCard { CardTitle = LanguageResources.EditHubNetworkStep1Title, CardText = LanguageResources.EditHubNetworkStep1Detail, ImageSource = "gr_energy" },
        };

        /// <summary>
        /// Shares FindQRTitle and the gr_qrfind picture with HelpFindApplianceQRInfoCards; only the
        /// detail text differs, FindQRDetail here and FindQRApplianceDetail there.
        /// </summary>
        public static List<InfoCard> HelpFindQRInfoCards { get; } = new List<InfoCard>()
        {
            new InfoCard { CardTitle = LanguageResources.FindQRTitle, CardText = LanguageResources.FindQRDetail, ImageSource = "gr_qrfind" },
        };

        public static List<InfoCard> HelpServiceModeInfoCards { get; } = new List<InfoCard>()
        {
            new InfoCard { CardTitle = LanguageResources.ServiceModeInfo, CardText = LanguageResources.ServiceModeInfoDetail, ImageSource = "gr_energy" },
        };

        public static List<InfoCard> HelpFindApplianceQRInfoCards { get; } = new List<InfoCard>()
        {
            new InfoCard { CardTitle = LanguageResources.FindQRTitle, CardText = LanguageResources.FindQRApplianceDetail, ImageSource = "gr_qrfind" },
        };

        /// <summary>
        /// The only card in this class that fills CardLinkText and CardLinkAddress; the address is
        /// the plain string AddEditHubBLE, so whatever reads CardLinkAddress must accept that exact
        /// text.
        /// </summary>
        public static List<InfoCard> HelpLanRedLight { get; } = new List<InfoCard>()
        {
            new InfoCard { CardTitle = LanguageResources.LanNoInternetConnection, CardText = LanguageResources.LanNoInternetConnectionDetail, ImageSource = "gr_alert", CardLinkText = LanguageResources.GoToAdvancedLan, CardLinkAddress = "AddEditHubBLE"},
        };

        public static List<InfoCard> HelpBLELightIsNotBlue { get; } = new List<InfoCard>()
        {
            new InfoCard { CardTitle = LanguageResources.BLELightNotBlue, CardText = LanguageResources.BLELightNotBlueDetail, ImageSource = "gr_alert" },
        };

        public static List<InfoCard> HelpAdvancedLanInfoCards { get; } = new List<InfoCard>()
        {
            new InfoCard { CardTitle = LanguageResources.AdvancedSettings, CardText = LanguageResources.AdvancedSettingsDetail, ImageSource = "gr_alert" },
        };

        /// <summary>
        /// Its second card uses the same resources as the single card in AddZoneInfoCards but is a
        /// separate InfoCard object, so editing one does not change the other.
        /// </summary>
        public static List<InfoCard> AddZoneApplianceInfoCards { get; } = new List<InfoCard>()
        {
            new InfoCard { CardTitle = LanguageResources.AddZoneApplianceStep1Title, CardText = LanguageResources.AddZoneApplianceStep1Detail, ImageSource = "gr_howadd" },
            new InfoCard { CardTitle = LanguageResources.AddZoneApplianceStep2Title, CardText = LanguageResources.AddZoneApplianceStep2Detail, ImageSource = "gr_whatzone" },
            new InfoCard { CardTitle = LanguageResources.AddZoneApplianceStep3Title, CardText = LanguageResources.AddZoneApplianceStep3Detail, ImageSource = "gr_qrfind" },

        };
        public static List<InfoCard> AddZoneInfoCards { get; } = new List<InfoCard>()
        {
            new InfoCard { CardTitle = LanguageResources.AddZoneApplianceStep2Title, CardText = LanguageResources.AddZoneApplianceStep2Detail, ImageSource = "gr_whatzone" },

        };

        /// <summary>
        /// HelpCylinderStats and HelpHubAddress both use the general Info title and differ only in
        /// text and picture.
        /// </summary>
        public static List<InfoCard> HelpCylinderStats { get; } = new List<InfoCard>()
        {
            new InfoCard { CardTitle = LanguageResources.Info, CardText = LanguageResources.CylinderInfo, ImageSource = "gr_smart" },

        };

        public static List<InfoCard> HelpHubAddress { get; } = new List<InfoCard>()
        {
            new InfoCard { CardTitle = LanguageResources.Info, CardText = LanguageResources.HowWeUseYourLocation, ImageSource = "gr_location" }

        };

    }
}

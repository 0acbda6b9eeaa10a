/*
 * Shared settings: an app identifier, the parts of a cache lifetime, a layout padding value, icon
 * and image resource names, and a push message key.
 */
namespace AppTrainer.VOs
{
    /// <summary>
    /// All members are static readonly fields rather than const, so assemblies that use them read
    /// the values at run time instead of copying them at compile time.
    /// </summary>
    public class Register
    {
        public static readonly string AppId = "00000000-0000-0000-0000-000000000000";

        /// <summary>
        /// Together the three parts give a cache lifetime of 30 minutes (0 hours, 30 minutes, 0
        /// seconds).
        /// </summary>
        public static readonly int CacheHours = 0;
        public static readonly int CacheMinutes = 30;
        public static readonly int CacheSeconds = 0;
        
        public static readonly int GlobalPadding = 10;

        public static readonly string IconPencil = "ic_pencil_outline";
        
        /// <summary>
        /// Icon resource names for file types; ImageExtensionDefault names the generic file icon.
        /// </summary>
        public static readonly string ImageExtensionAvi = "ic_extension_avi";
        public static readonly string ImageExtensionCsv = "ic_extension_csv";
        public static readonly string ImageExtensionDoc = "ic_extension_doc";
        public static readonly string ImageExtensionHtml = "ic_extension_html";
        public static readonly string ImageExtensionJpg = "ic_extension_jpg";
        public static readonly string ImageExtensionMp3 = "ic_extension_mp3";
        public static readonly string ImageExtensionMp4 = "ic_extension_mp4";
        public static readonly string ImageExtensionPdf = "ic_extension_pdf";
        public static readonly string ImageExtensionPng = "ic_extension_png";
        public static readonly string ImageExtensionGif = "ic_extension_gif";
        public static readonly string ImageExtensionPpt = "ic_extension_ppt";
        public static readonly string ImageExtensionTex = "ic_extension_txt";
        public static readonly string ImageExtensionTxt = "ic_extension_txt";
        public static readonly string ImageExtensionXls = "ic_extension_xls";
        public static readonly string ImageExtensionZip = "ic_extension_zip";
        public static readonly string ImageExtensionDefault = "ic_extension_file";

        /// <summary>
        /// Placeholder image file names, one general and one for locations.
        /// </summary>
        public static readonly string ImagePlaceholder = "placeholder.png";
        public static readonly string ImagePlaceholderLocation = "dummy_firma.png";

        /// <summary>
        /// Launch images come in pairs per page and language: a first image and a second image
        /// marked "2", with German names ending "_de" and English names ending "_en".
        /// </summary>
        public static readonly string ImageInfoPageOneDe = "launch_dashboard_de.png";
        public static readonly string ImageInfoPageOne2De = "launch_dashboard_2_de.png";
        public static readonly string ImageInfoPageTwoDe = "launch_calendar_de.png";
        public static readonly string ImageInfoPageTwo2De = "launch_calendar_2_de.png";
        public static readonly string ImageInfoPageThreeDe = "launch_practicalinstr_de.png";
        public static readonly string ImageInfoPageThree2De = "launch_practicalinstr_2_de.png";
        public static readonly string ImageInfoPageFourDe = "launch_participant_de.png";
        public static readonly string ImageInfoPageFour2De = "launch_participant_2_de.png";
        public static readonly string ImageInfoPageFiveDe = "launch_participation_de.png";
        public static readonly string ImageInfoPageFive2De = "launch_participation_2_de.png";
        public static readonly string ImageInfoPageOneEn = "launch_dashboard_en.png";
        public static readonly string ImageInfoPageOne2En = "launch_dashboard_2_en.png";
        public static readonly string ImageInfoPageTwoEn = "launch_calendar_en.png";
        public static readonly string ImageInfoPageTwo2En = "launch_calendar_2_en.png";
        public static readonly string ImageInfoPageThreeEn = "launch_practicalinstr_en.png";
        public static readonly string ImageInfoPageThree2En = "launch_practicalinstr_2_en.png";
        public static readonly string ImageInfoPageFourEn = "launch_participant_en.png";
        public static readonly string ImageInfoPageFour2En = "launch_participant_2_en.png";
        public static readonly string ImageInfoPageFiveEn = "launch_participation_en.png";
        public static readonly string ImageInfoPageFive2En = "launch_participation_2_en.png";

        public static readonly string ImageDashboardLogo = "weblogo.png";

        /// <summary>
        /// Name of the key that carries a push message's type.
        /// </summary>
        public static readonly string PUSH_MESSAGE_TYPE = "PushMessageType";
    }
}

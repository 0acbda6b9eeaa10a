/*
 * Plain data classes describe a nested app configuration tree that Newtonsoft.Json reads from or
 * writes to JSON, with AppConfiguration as the root holding style, key and environment sections.
 * The classes have only public get/set properties, with no initializers or logic. So a section
 * missing from the JSON stays null, a missing int stays 0 and a missing bool stays false. AppStyle
 * holds two AppTheme instances of the same shape, one per mode, while logos and icons sit beside
 * them and are shared by both modes. Only two attributes change the default mapping: a renamed key
 * on AppCenterKeys and name-based output for StatusBarColorType.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace AppTrainer.Configuration
{
    /// <summary>
    /// Root object for deserialization; none of its three sections is created by this class, so
    /// callers walking into nested sections must check each level for null.
    /// </summary>
    public class AppConfiguration
    {
        public AppStyle AppStyle { get; set; }
        public AppCenterKeys AppCenterKeys { get; set; }
        public AppEnvironment AppEnvironment { get; set; }
    }

    /// <summary>
    /// Environment values are kept as raw strings; no format or presence check happens here, so an
    /// empty or absent value reaches consumers unchanged.
    /// </summary>
    public class AppEnvironment
    {
        public string Server { get; set; }
        public string CacheKey { get; set; }
        public string FirebaseAppId { get; set; }
        public string FirebaseSenderId { get; set; }
    }

    /// <summary>
    /// LightMode and DarkMode are independent objects, so a value set in one mode is not copied to
    /// the other; logos have no per-mode split and instead carry separate light and dark entries,
    /// such as AboutLight and AboutDark.
    /// </summary>
    public class AppStyle
    {
        public AppTheme LightMode { get; set; }
        public AppTheme DarkMode { get; set; }
        public Logos Logos { get; set; }
        public Icons Icons { get; set; }
    }

    /// <summary>
    /// The same type serves both modes, so a property added here must be supplied in both the light
    /// and dark JSON sections, or it will be null in the mode that lacks it.
    /// </summary>
    public class AppTheme
    {
        public GlobalStyle Global { get; set; }
        public ToolbarStyle Toolbar { get; set; }
        public SplashscreenStyle Splashscreen { get; set; }
        public StandardColors StandardColors { get; set; }
        public Controls Controls { get; set; }
        public Appointments Appointments { get; set; }
    }


    /// <summary>
    /// A kind whose section is missing from the JSON leaves its property null, while a section
    /// present without IsEnabled reads as disabled.
    /// </summary>
    public class Appointments
    {
        public Appointment Message { get; set; }
        public Appointment Event { get; set; }
        public Appointment InstructorDate { get; set; }
        public Appointment SingleAppointment { get; set; }
        public Appointment PracticalTrainingUnit { get; set; }
    }

    public class Logos
    {
        public SvgImage AboutLight { get; set; }
        public SvgImage AboutDark { get; set; }
        public SvgImage LoginLight { get; set; }
        public SvgImage LoginDark { get; set; }
    }

    public class Icons
    {
        public SimpleIcon ChevronRight_Black { get; set; }
        public SimpleIcon ChevronRight_Grey { get; set; }
        public SimpleIcon ChevronLeft_Black { get; set; }
        public SimpleIcon Close_Black { get; set; }
        public SimpleIcon Menu_White { get; set; }
        public SimpleIcon Dashboard_Black { get; set; }
        public SimpleIcon Dashboard_Orange { get; set; }
        public SimpleIcon Messages_Black { get; set; }
        public SimpleIcon Messages_Orange { get; set; }
        public SimpleIcon Calendar_Black { get; set; }
        public SimpleIcon Calendar_Orange { get; set; }
        public SimpleIcon InstructorDates_Black { get; set; }
        public SimpleIcon InstructorDates_Orange { get; set; }
        public SimpleIcon UnconfirmedEvents_Black { get; set; }
        public SimpleIcon UnconfirmedEvents_Orange { get; set; }
        public SimpleIcon Updates_Black { get; set; }
        public SimpleIcon Updates_Orange { get; set; }
        public SimpleIcon Settings_Black { get; set; }
        public SimpleIcon Settings_Orange { get; set; }
        public SimpleIcon Info_Black { get; set; }
        public SimpleIcon Info_White { get; set; }
        public SimpleIcon Logout_Black { get; set; }
        public SimpleIcon ParticipationConfirmations_Orange { get; set; }
        public SimpleIcon Location_Grey { get; set; }
        public SimpleIcon Circle_Orange { get; set; }
        public SimpleIcon Attachment_Grey { get; set; }
        public SimpleIcon MessageUnread_White { get; set; }
        public SimpleIcon DatePicker_Black { get; set; }
        public SimpleIcon TimePicker_Black { get; set; }
        public SimpleIcon InSeries_Black { get; set; }
        public SimpleIcon Edit_White { get; set; }
        public SimpleIcon Delete_White { get; set; }
        public SimpleIcon QRCode_Black { get; set; }
        public SimpleIcon QRCode_White { get; set; }
        public SimpleIcon Check_AECA27 { get; set; }
        public SimpleIcon Fail_D4121E { get; set; }
        public SimpleIcon Share_Black { get; set; }
        /// <summary>
        /// Extensions holds any further icons; it is null rather than empty when the JSON omits it,
        /// and duplicate entries are kept as given because a List does no checking.
        /// </summary>
        public List<SimpleIcon> Extensions { get; set; }
    }

    public class Buttons
    {
        public SimpleButton Default { get; set; }
        public SimpleButton Abort { get; set; }
        public SimpleButton Edit { get; set; }
        public SimpleButton Delete { get; set; }
        public SimpleButton Danger { get; set; }
    }

    /// <summary>
    /// Colors throughout this model are stored as strings and are not parsed or validated at this
    /// level.
    /// </summary>
    public class GlobalStyle
    {
        public string PrimaryColor { get; set; }
    }

    public class ToolbarStyle
    {
        public string StatusbarBackgroundColor { get; set; }
        /// <summary>
        /// Unlike the surrounding color strings, the status bar text color is limited to the two
        /// StatusBarColorType members.
        /// </summary>
        public StatusBarColorType StatusbarTextColor { get; set; }
        public string ToolbarBackgroundColor { get; set; }
    }

    public class SplashscreenStyle
    {
        public string BackgroundColor { get; set; }
        /// <summary>
        /// Logo dimensions are plain ints, so an omitted width or height deserializes as 0 rather
        /// than causing an error.
        /// </summary>
        public int LogoWidth { get; set; }
        public int LogoHeight { get; set; }
    }

    /// <summary>
    /// Refers to an image by Name together with its size; Height and Width become 0 when absent.
    /// </summary>
    public class SvgImage
    {
        public string Name { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
    }

    public class StandardColors
    {
        public BackgroundColors Background { get; set; }
        public TextColors Text { get; set; }
        public SeparatorColors Separators { get; set; }
        public StatusColors Status { get; set; }
        public string Abort { get; set; }
        public string Confirm { get; set; }
    }

    public class BackgroundColors
    {
        public string Primary { get; set; }
        public string Main { get; set; }
        public string Overlay { get; set; }
        public string Selection { get; set; }
        public string Indicator { get; set; }
        public string Cell { get; set; }
    }

    public class TextColors
    {
        public string Link { get; set; }
        public string Primary { get; set; }
        public string Secondary { get; set; }
        public string GreyLevel0 { get; set; }
        public string GreyLevel1 { get; set; }
        public string GreyLevel2 { get; set; }
        public string GreyLevel3 { get; set; }
        public string GreyLevel4 { get; set; }
    }

    public class SeparatorColors
    {
        public string Light { get; set; }
        public string Dark { get; set; }
    }

    public class StatusColors
    {
        public string Present { get; set; }
        public string Absent { get; set; }
        public string PartlyAbsent { get; set; }
    }

    public class Controls
    {
        public SimpleSwitch Switch { get; set; }
        public SimpleEntry Entry { get; set; }
        public SimpleCheckBox CheckBox { get; set; }
        public SimpleSegment Segment { get; set; }
        public Buttons Buttons { get; set; }
    }

    public class SimpleSegment
    {
        public string BorderColor { get; set; }
        public string BackgroundColor { get; set; }
    }

    public class SimpleSwitch
    {
        public string SwitchThumbColor { get; set; }
        public string SwitchOffTrackColor { get; set; }
        public string SwitchOnTrackColor { get; set; }
    }

    public class SimpleCheckBox
    {
        public string CheckedColor { get; set; }
        public string TextColor { get; set; }
        public string UncheckedColor { get; set; }
        public string TickColor { get; set; }
    }

    public class SimpleButton
    {
        public string BackgroundColor { get; set; }
        public string Color { get; set; }
        public string BorderColor { get; set; }
    }

    public class SimpleEntry
    {
        public string Color { get; set; }
        public string PlaceholderColor { get; set; }
        public string BackgroundColor { get; set; }
        public string FocusedColor { get; set; }
        public string UnfocusedColor { get; set; }
    }

    /// <summary>
    /// Each icon entry pairs its own Name with its own Color, so two entries with the same name
    /// stem are still configured separately.
    /// </summary>
    public class SimpleIcon
    {
        public string Name { get; set; }
        public string Color { get; set; }
    }

    public class Appointment
    {
        /// <summary>
        /// Defaults to false when missing from the JSON, so an appointment kind stays off unless
        /// its section explicitly sets this.
        /// </summary>
        public bool IsEnabled { get; set; }
        public string PrimaryColor { get; set; }
        public string BadgeColor { get; set; }
    }

    public class AppCenterKeys
    {
        /// <summary>
        /// Pins the JSON key to "iOS" for both reading and writing; without the attribute,
        /// serialization would write the C# name "Ios".
        /// </summary>
        [JsonProperty(PropertyName = "iOS")]
        public string Ios { get; set; }
        public string Android { get; set; }
    }

    /// <summary>
    /// StringEnumConverter makes the enum travel as its member name, for example "Light", rather
    /// than as its underlying number 1.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum StatusBarColorType
    {
        /// <summary>
        /// Member order fixes the underlying values Dark = 0 and Light = 1; because an enum
        /// defaults to 0, a StatusbarTextColor omitted from the JSON reads as Dark.
        /// </summary>
        Dark,
        Light
    }
}

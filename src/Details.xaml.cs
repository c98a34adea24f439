/*
 * Shows one event-log record in a details window. The constructor takes the record and works out
 * display text for its level, description and audit keywords. It binds the record to the grid for
 * the other fields and sets a taskbar overlay image that matches the level. ShowOverlayIcon reads
 * the record and the keyword text stored by the constructor, so it can only run after both are
 * set; it runs from the constructor and again once the content is rendered.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Threading;

namespace EventLogDetails
{
    /// <summary>
    /// Interaction logic for Details.xaml
    /// </summary>
    public partial class Details : Window
    {
        #region member data
        public EventRecord eventRecord { get { return _eventRecord; } set { _eventRecord = value; } }

        private EventRecord _eventRecord;

        private string erDescription { get { return _erDescription; } set { _erDescription = value; } }
        private string _erDescription;

        private string erLevelDisplayName { get { return _erLevelDisplayName; } set { _erLevelDisplayName = value; } }
        private string _erLevelDisplayName;

        /// <summary>
        /// Names of the standard audit and event-log keyword bits set on the record, as formatted
        /// by the constructor; ShowOverlayIcon compares this text with AuditFailure and
        /// AuditSuccess.
        /// </summary>
        private string erKeywords { get { return _erKeywords; } set { _erKeywords = value; } }
        private string _erKeywords;

        #endregion

        /// <summary>
        /// Builds a WPF bitmap from the icon's native handle; Int32Rect.Empty takes the whole icon
        /// and the empty size options keep its own size.
        /// </summary>
        public static ImageSource ConvertToImageSource(Icon icon)
        {
            return Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        }

        public Details()
        {
            InitializeComponent();
        }

        public void ShowOverlayIcon()
        {
            // The level is told by its number, since level names are localized. Level 0, which
            // audit events use, counts as Information. Information entries are told apart by
            // their audit keyword first, so audit failures get the lock image and audit successes
            // the key image instead of the plain information icon.
            StandardEventLevel level = (StandardEventLevel)_eventRecord.Level.GetValueOrDefault();
            if (level == StandardEventLevel.Informational || level == StandardEventLevel.LogAlways)
            {
                // The whole text must match, ignoring case, so a record with several of these
                // keyword bits, which is formatted as a comma-separated list, falls through to the
                // plain information icon.
                if (String.Compare(_erKeywords, "AuditFailure", true) == 0)
                {
                    taskBarItemInfoOverlay.Overlay = (ImageSource)FindResource("LockImage");
                    return;
                }

                if (String.Compare(_erKeywords, "AuditSuccess", true) == 0)
                {
                    taskBarItemInfoOverlay.Overlay = (ImageSource)FindResource("KeyImage");
                    return;
                }

                taskBarItemInfoOverlay.Overlay = ConvertToImageSource(System.Drawing.SystemIcons.Information);
                return;
            }

            if (level == StandardEventLevel.Error)
            {
                taskBarItemInfoOverlay.Overlay = (ImageSource)FindResource("ExclamationImage");
                return;
            }

            if (level == StandardEventLevel.Warning)
            {
                taskBarItemInfoOverlay.Overlay = ConvertToImageSource(System.Drawing.SystemIcons.Warning);
                return;
            }

            // Any other level, such as Verbose or a provider's own, leaves the overlay unchanged.
            if (level == StandardEventLevel.Critical)
            {
                taskBarItemInfoOverlay.Overlay = ConvertToImageSource(System.Drawing.SystemIcons.Error);
            }
        }

        public Details(EventRecord er)
        {
            InitializeComponent();
            eventRecord = er;

            // WPF formats bound values as en-US unless Language is set, so the window takes the
            // name of the current thread's culture for its bound dates and numbers.
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);

            // Some providers leave LevelDisplayName empty. The raw level number is then mapped to
            // its StandardEventLevel name, so the level text is still shown; for example 2 gives
            // "Error".
            if (String.IsNullOrEmpty(er.LevelDisplayName)) { 

                erLevelDisplayName = Enum.GetName(typeof(StandardEventLevel),er.Level);

            } else
            {
                erLevelDisplayName = er.LevelDisplayName;
            }

            // When the provider's message text cannot be formatted, the description is left empty
            // so that the fallback text below is used.
            try
            {
                erDescription = er.FormatDescription();
            }
            catch (EventLogException)
            {
                erDescription = String.Empty;
            }
            catch (NullReferenceException)
            {
                erDescription = String.Empty;
            }

            // An empty result, whether it was returned or set by a catch above, is replaced by a
            // message that names the event ID and provider and points to the XML.
            if (String.IsNullOrEmpty(_erDescription))
            {
                erDescription = 
                    String.Format("The description for Event ID {0} from source {1} cannot be found. Either the component that raises this event is not installed on your local computer or the installation is corrupted. You can install or repair the component on the local computer.\n\rIf the event originated on another computer, the display information had to be saved with the event.\n\rThe following information was included with the event:\n\rSee XML-details",er.Id.ToString(), er.ProviderName);
            }
            try
            {

                // The mask keeps bits 40 to 55, where the standard keywords sit, and drops the
                // provider's own bits. For example, 0x8020000000000000 masks to
                // 0x0020000000000000, which formats as "AuditSuccess". A record with none of those
                // bits formats as "None".
                if (er.Keywords != null) {

                    erKeywords = string.Format("{0:G}", (StandardEventKeywords)(er.Keywords & 0x00FFFF0000000000));

                } else
                {
                    erKeywords = String.Empty;
                }
            }
            catch (NullReferenceException e)
            {
                MessageBox.Show(e.Message, "Error");
            }

            // Grid bindings read the other fields straight from the record; level, keywords and
            // description are computed above, so they are set on their text boxes directly.
            gridDetails.DataContext = er;

            tbLevel.Text = erLevelDisplayName;
            tbKeywords.Text = erKeywords;
            tbDescription.Text = erDescription;

            this.ShowOverlayIcon();
        }

        /// <summary>
        /// Copies the record's full XML, which the fallback description refers to. If the clipboard
        /// is held by another process or the thread is not STA, a message box reports it instead of
        /// the exception propagating.
        /// </summary>
        private void cmCopyXml_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                Clipboard.SetText(_eventRecord.ToXml());
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
                MessageBox.Show("The Clipboard could not be cleared. This typically occurs when the Clipboard is being used by another process.");
            }
            catch (System.Threading.ThreadStateException)
            {
                MessageBox.Show("The current thread is not in single-threaded apartment (STA) mode. Add the STAThreadAttribute to your application's Main method.");
            }
            catch (ArgumentNullException)
            {
                MessageBox.Show("text is null or Empty");
            }
        }

        private void cmCloseDetails_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Applies the same overlay again once the window's content has been rendered.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            this.ShowOverlayIcon();
        }

    }
}

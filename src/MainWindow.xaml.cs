/*
 * Reads a log name, provider, event ID and optional level from the command line. It queries that
 * log for matching events, newest first, and opens the Details window for the most recent match.
 * Too few arguments show the About dialog instead, and a failed or empty query shows a warning. In
 * each case the main window closes itself from the constructor, after Details is closed when one
 * was shown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EventLogDetails
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // command line vars
        private string LogName;
        /// <summary>
        /// Raw strings given with -LogName, -Source, -EventID and -Level; each starts empty.
        /// </summary>
        private string Source;
        private string EventID;
        private string Level;

        /// <summary>
        /// Builds an XPath filter on provider, numeric level and event ID, shows it in a message
        /// box, then reads every match into a list, newest first.
        /// </summary>
        private List<EventRecord> GetEventRecords(string LogName, int level, string Source, string EventID)
        {

            List<EventRecord> eventRecords = new List<EventRecord>();
            EventRecord eventRecord;
            string queryString = string.Format("*[System/Provider/@Name=\"{0}\" and System/Level={1} and System/EventID={2}]", Source, level, EventID);
            EventLogQuery eventsQuery = new EventLogQuery(LogName, PathType.LogName, queryString);
            eventsQuery.ReverseDirection = true;
            MessageBox.Show(queryString,"queryString");
            EventLogReader er = new EventLogReader(eventsQuery);
            while ((eventRecord = er.ReadEvent()) != null)
            {
                eventRecords.Add(eventRecord);
            }
            er.Dispose();
            return eventRecords;
        }


        /// <summary>
        /// Level "0", the default, drops the level condition; any other value may be a level name
        /// or a number. For example, "warning" becomes "3" and adds System/Level=3. A value that is
        /// none of the four names, such as "2", goes into the query as given.
        /// </summary>
        private List<EventRecord> GetEventRecords(string LogName, string Source, string EventID, string Level = "0")
        {
            List<EventRecord> eventRecords = new List<EventRecord>();
            EventRecord eventRecord;
            EventLogReader er;
            string queryString;

            if (Level == "0")
            {
                queryString = string.Format("*[System/Provider/@Name=\"{0}\" and System/EventID={1}] ", Source, EventID);
            }
            else
            {
                if (Level.Equals("Critical", StringComparison.OrdinalIgnoreCase)) { Level = "1"; }
                else if (Level.Equals("Error", StringComparison.OrdinalIgnoreCase)) { Level = "2"; }
                else if (Level.Equals("Warning", StringComparison.OrdinalIgnoreCase)) { Level = "3"; }
                else if (Level.Equals("Information", StringComparison.OrdinalIgnoreCase)) { Level = "4"; }
                queryString = string.Format("*[System/Provider/@Name=\"{0}\" and System/EventID={1} and System/Level={2}] ", Source, EventID, Level);
            }
            EventLogQuery eventsQuery = new EventLogQuery(LogName, PathType.LogName, queryString);

            // Reverse reading returns the newest match first, and the constructor passes that
            // match to Details.
            eventsQuery.ReverseDirection = true;

            // If the log cannot be opened, the reason is shown and null is returned, which the
            // caller treats like an empty result.
            try
            {
                er = new EventLogReader(eventsQuery);
            }
            catch (UnauthorizedAccessException e)
            {
                MessageBox.Show(e.Message, "Access denied", MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }
            catch (EventLogNotFoundException e)
            {
                MessageBox.Show(e.Message, "Name of the event log or the path to the event log file does not exist", MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }
            catch (EventLogException e)
            {
                MessageBox.Show(e.Message, "Error opening log-file", MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }

            while ((eventRecord = er.ReadEvent()) != null)
            {
                eventRecords.Add(eventRecord);
            }
            er.Dispose();
            return eventRecords;
        }

        #region GUI
        // About dialogen
        private void About()
        {
            AboutDialog ad = new AboutDialog();
            ad.ShowDialog();
        }

        #endregion

        public MainWindow()
        {
            InitializeComponent();

            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);

            // Windows Vista is version 6.0, so any major version below 6 ends the process.
            if (Environment.OSVersion.Version.Major < 6)
                {
                   MessageBox.Show("Minimum supported OS is Windows Vista or higher!");
                   Environment.Exit(Environment.ExitCode);
                }

            string[] args = Environment.GetCommandLineArgs();

            LogName = "";
            Source = "";
            EventID = "";
            Level = "";

            // Element 0 is the program path, so fewer than three elements means not even one name
            // and value pair was given.
            if (args.Length < 3)
            {
                About();
                Close();
                return;
            }


            
            List<EventRecord> eventRecords;

            // Pairs are read from index 1, and the i + 1 bound skips a trailing name that has no
            // value. Unknown names are skipped together with their value, and a repeated name
            // keeps its last value.
            for (int i = 1; i + 1 < args.Length; i+=2)
            {

                if (args[i].Equals("-LogName", StringComparison.OrdinalIgnoreCase))
                {
                    LogName = args[i+1];
                    continue;
                }

                if (args[i].Equals("-Source", StringComparison.OrdinalIgnoreCase))
                {
                    Source = args[i+1];
                    continue;
                }

                if (args[i].Equals("-EventID", StringComparison.OrdinalIgnoreCase))
                {
                    EventID = args[i + 1];
                    continue;
                }

                if (args[i].Equals("-Level", StringComparison.OrdinalIgnoreCase))
                {
                    Level = args[i + 1];
                    continue;
                }

            }

            // Without -Level the default of "0" applies, so events of every level match.
            if (Level.Length > 0)
            {
                eventRecords = GetEventRecords(LogName, Source, EventID, Level);
            } else
            {
                eventRecords = GetEventRecords(LogName, Source, EventID);
            }

            if (eventRecords == null) { 
            
                MessageBox.Show("No Events found\n\rProbably incorrect command line arguments.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);

                Close();
                return;
            }


            if (eventRecords.Count == 0)
            {
                MessageBox.Show("No Events found\n\rProbably incorrect command line arguments.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);

                Close();
                return;
            }


            // ShowDialog blocks until Details closes, and only then is every record read disposed.
            Details details = new Details(eventRecords[0]);

            details.ShowDialog();
            foreach (EventRecord record in eventRecords) { record.Dispose(); }

            Close();

        }
    }
}

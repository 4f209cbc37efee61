/*
 * Reads a user's Google Calendar data with read-only access and turns it into the plugin's own
 * calendar groups and list items. Each public call first gets an OAuth user credential, which is
 * kept in a file store under the timeline key, and then builds a new CalendarService with it.
 * Fetching events first loads the shared calendar colour palette, once per instance, into
 * CalendarColors. It then keeps only the selected calendars and pulls each one's events in the
 * requested time window.
 */
using Google;
using Google.Apis;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        /// <summary>
        /// Holds the OAuth tokens, one entry per timeline key, so authorization is only interactive
        /// when no token is stored yet.
        /// </summary>
        private readonly FileDataStore fileDataStore;
        /// <summary>
        /// Maps a calendar colour id to its definition and stays null until GetColors runs.
        /// </summary>
        private IDictionary<string, ColorDefinition> calendarColors;
        private readonly string clientSecret = ManicTime.Common.ApiService.Decode("aHeZJolraOA7G5eQZOnuRgxAN7RDrlrh");
        private readonly string clientId = ManicTime.Common.ApiService.Decode("NjkwMjI3Mjk4MjYtZGJvaHQyYWJiMTVwZWg1ZHZvbGlrNjg1Zms5a3RhMGcuYXBwcy5nb29nbGV1c2VyY29udGVudC5jb20=");

        public GoogleCalendarService(string keyPath)
        {
            // With true as the second argument, keyPath is used as a full folder path rather than
            // a folder under the user's application data.
            this.fileDataStore = new FileDataStore(keyPath, true);
        }

        public IDictionary<string, ColorDefinition> CalendarColors
        {
            get { return calendarColors; }
            set { calendarColors = value; }
        }

        /// <summary>
        /// Replaces CalendarColors with the calendar palette from the colors endpoint, keyed by the
        /// ids that calendar entries name in ColorId.
        /// </summary>
        public async Task GetColors(string timelineKey)
        {
            var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            var initializer = new BaseClientService.Initializer { HttpClientInitializer = credential, ApplicationName = ManicTime.Common.ApiService.Decode("VXVwzzPrhEBojL6qEiV1XvYs") };
            CalendarService service = new CalendarService(initializer);

            var colors = await service.Colors.Get().ExecuteAsync();
            CalendarColors = colors.Calendar;
        }

        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            try
            {
                var secrets = new ClientSecrets();
                secrets.ClientId = this.clientId;
                secrets.ClientSecret = this.clientSecret;
                string[] scopes = new string[] { CalendarService.Scope.CalendarReadonly };

                // The timeline key serves as the user id, so each timeline has its own stored
                // token.
                return await GoogleWebAuthorizationBroker.AuthorizeAsync(secrets, scopes, timelineKey, cancellationToken, fileDataStore).ConfigureAwait(false);
            } catch (ArgumentException ex)
            {
                // Only an ArgumentException is swapped for one with a fixed message. All other
                // exceptions reach the caller unchanged.
                throw new ArgumentException(ManicTime.Common.ApiService.Decode("VW5hYmxlIHRvIGF1dGhlbnRpY2F0ZSB1c2VyLiBDaGVjayB5b3VyIGludGVybmV0IGNvbm5lY3Rpb24") + ".");
            }
        }

        public async Task<CalendarGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
        {
            // get colors if this is the first time we are calling this
            if(CalendarColors == null)
                await GetColors(timelineKey);

            var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            var initializer = new BaseClientService.Initializer { HttpClientInitializer = credential, ApplicationName = ManicTime.Common.ApiService.Decode("VXVwzzPrhEBojL6qEiV1XvYs") };
            CalendarService service = new CalendarService(initializer);

            var calendarList = await service.CalendarList.List().ExecuteAsync();
            // Keeps only entries whose Selected is true, so a null Selected counts as not
            // selected. A null calendarIds lets every selected calendar through.
            var allCalendars = calendarList.Items.Where(c => c.Selected.HasValue && c.Selected.Value && (calendarIds == null || calendarIds.Contains(c.Id)));
                
            var groups = new List<CalendarGroup>();

            foreach (var calendar in allCalendars)
            {

                // Events for each calendar are fetched one after another, in the order of the
                // calendar list.
                var events = await GetCalendarEvents(service, calendar.Id, from, to);
                    
                var group = new CalendarGroup()
                {
                    Id = calendar.Id,
                    Title = calendar.Summary,
                    Color = Convert.ToInt32(CalendarColors[calendar.ColorId].Foreground.TrimStart('#'), 16),
                    CalendarEvents = events.Items.Select(CalendarEvent.FromGoogleEvent).ToArray()
                };

                groups.Add(group);
            }

            return groups.ToArray();
               
        }

        /// <summary>
        /// Returns the response from a single request for one calendar, limited to events between
        /// from and to.
        /// </summary>
        public async Task<Events> GetCalendarEvents(CalendarService service, string calendarId, DateTime from, DateTime to)
        {
            var listRequest = service.Events.List(calendarId);
            listRequest.TimeMin = from;
            listRequest.TimeMax = to;

            // Tell the service to flatten repeating events.
            listRequest.SingleEvents = true;

            return await listRequest.ExecuteAsync();
        }

        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            var initializer = new BaseClientService.Initializer { HttpClientInitializer = credential, ApplicationName = ManicTime.Common.ApiService.Decode("VXVwzzPrhEBojL6qEiV1XvYs") };
            CalendarService service = new CalendarService(initializer);

            var calendarList = await service.CalendarList.List().ExecuteAsync();

            // Every calendar is returned whether it is selected or not, and each list item starts
            // unchecked.
            return calendarList.Items.Select(ToListItem).ToArray();
        }

        private System.Windows.Media.Color ToMediaColor(System.Drawing.Color c)
        {
            // Copies the alpha, red, green and blue channels one to one from the System.Drawing
            // colour to the WPF colour.
            return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        private GoogleCalendarListItem ToListItem(CalendarListEntry item)
        {
            return new GoogleCalendarListItem()
            {
                IsChecked = false,
                Summary = item.Summary,
                Id = item.Id,
                Description = item.Description,
                BackgroundColor = ToMediaColor(ColorTranslator.FromHtml(item.BackgroundColor))
            };
        }
    }
}

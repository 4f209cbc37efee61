// Stand-in for the host application's helpers: threads, calendar days, colours, help topics,
// events, translation, HTTP and XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Serialization;
using Oblatix.ManicTime.Plugins;

namespace ManicTime.Common
{
    /// <summary>
    /// The host's decoder of its hidden strings is not part of this stand-in: every argument is
    /// handed back unchanged.
    /// </summary>
    public static class ApiService
    {
        public static string Decode(string value)
        {
            return value;
        }
    }
}

namespace ManicTime.Client
{
    /// <summary>
    /// The host's calendar date is a day number (days since 1 January of the year 1), and a day
    /// starts at local midnight.
    /// </summary>
    public static class DayStartShiftHelper
    {
        public static DateTime AsStartDateTime(int calendarDate)
        {
            return new DateTime(calendarDate * TimeSpan.TicksPerDay, DateTimeKind.Local);
        }
    }
}

namespace Oblatix.ManicTime.Client
{
    public static class RandomColorGenerator
    {
        private static readonly Random Random = new Random();

        /// <summary>
        /// An RGB colour as 0xRRGGBB.
        /// </summary>
        public static int GetRandomColor()
        {
            lock (Random)
                return Random.Next(0x1000000);
        }
    }
}

namespace Oblatix.ManicTime.Client.BackgroundTasks
{
    public static class ThreadPoolWrapper
    {
        public static void QueueUserWorkItem(Action work)
        {
            ThreadPool.QueueUserWorkItem(_ => work());
        }
    }
}

namespace Oblatix.ManicTime.Client.Plugins.AtomFeed
{
    /// <summary>
    /// The title of an Atom feed.
    /// </summary>
    [XmlRoot("feed", Namespace = "http://www.w3.org/2005/Atom")]
    public class FeedDto
    {
        [XmlElement("title")]
        public string Title { get; set; }
    }
}

namespace Oblatix.ManicTime.Common
{
    public static class WebTopics
    {
        public const string HelpAddGoogleTimeline = "help/add-google-calendar-timeline";
        public const string HelpAddOutlookDotComTimeline = "help/add-outlook-com-calendar-timeline";
    }

    public static class StringExtensions
    {
        public static bool Is(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }
    }

    public interface IEventHub
    {
        void Subscribe<T>(Action<T> handler);
    }

    /// <summary>
    /// Hands each published subject to the handlers of its type, on the publisher's thread.
    /// </summary>
    public class EventHub : IEventHub
    {
        private readonly List<Delegate> _handlers = new List<Delegate>();

        public void Subscribe<T>(Action<T> handler)
        {
            lock (_handlers)
                _handlers.Add(handler);
        }

        public void Publish<T>(T subject)
        {
            Action<T>[] handlers;
            lock (_handlers)
                handlers = _handlers.OfType<Action<T>>().ToArray();
            foreach (var handler in handlers)
                handler(subject);
        }
    }
}

namespace Oblatix.ManicTime.Common.Localization
{
    public static class Translation
    {
        public static ITranslator Current { get; set; } = new Translator();
    }
}

namespace Oblatix.ManicTime.Common.Http
{
    /// <summary>
    /// The response to an HTTP GET.
    /// </summary>
    public class HttpStream : IDisposable
    {
        private readonly WebResponse _response;

        public HttpStream(string url)
        {
            _response = WebRequest.Create(url).GetResponse();
        }

        public string GetAllText()
        {
            using (var reader = new StreamReader(_response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        public void Dispose()
        {
            _response.Dispose();
        }
    }
}

namespace Oblatix.ManicTime.Shared.Xml
{
    public class MemoryXmlSerializer<T>
    {
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(T));

        public string Serialize(T value)
        {
            using (var writer = new StringWriter())
            {
                _serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        public T Deserialize(string xml)
        {
            using (var reader = new StringReader(xml))
                return (T)_serializer.Deserialize(reader);
        }
    }
}

namespace Oblatix.ManicTime.Shared.Helpers
{
    public static class EnumerableExtensions
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}

// Stand-in for the Impinj Octane SDK and its reader device, which no registry serves: only what
// OctaneSdkExamples.Query calls. The device is the peer of a TCP connection on port 5084 that
// writes one line a tag in its field, "EPC PORT", then closes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace Impinj.OctaneSdk
{
    public class OctaneSdkException : Exception
    {
        public OctaneSdkException(string message) : base(message) { }
    }

    public enum ReportMode { Individual }

    public enum ReaderMode { AutoSetDenseReader }

    public enum SearchMode { DualTarget }

    public class ReportSettings
    {
        public bool IncludeAntennaPortNumber;
        public ReportMode Mode;
    }

    public class AntennaSettings
    {
        /// <summary>The stand-in device reads every antenna it names.</summary>
        public void EnableAll() { }
    }

    public class Settings
    {
        public ReportSettings Report = new ReportSettings();
        public ReaderMode ReaderMode;
        public SearchMode SearchMode;
        public ushort Session;
        public AntennaSettings Antennas = new AntennaSettings();
    }

    public class Tag
    {
        public string Epc;
        public ushort AntennaPortNumber;

        public override bool Equals(object obj)
        {
            Tag other = obj as Tag;
            return other != null && other.Epc == Epc;
        }

        public override int GetHashCode()
        {
            return Epc.GetHashCode();
        }
    }

    public class TagReport : IEnumerable<Tag>
    {
        public List<Tag> Tags = new List<Tag>();

        public IEnumerator<Tag> GetEnumerator() { return Tags.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ImpinjReader
    {
        const int Port = 5084;

        public delegate void TagsReportedHandler(ImpinjReader sender, TagReport report);

        public event TagsReportedHandler TagsReported;

        private TcpClient connection;
        private Settings settings = new Settings();
        private bool started;

        public void Connect(string hostname)
        {
            Disconnect();
            try
            {
                connection = new TcpClient(hostname, Port);
            }
            catch (SocketException e)
            {
                throw new OctaneSdkException("Failed to connect to " + hostname + ": " + e.Message);
            }
        }

        public Settings QueryDefaultSettings()
        {
            // Returns fresh local defaults, unlike the SDK, which asks the connected reader for
            // them.
            return new Settings();
        }

        public void ApplySettings(Settings settings)
        {
            // Only stores the settings locally, unlike the SDK, which sends them to the reader.
            this.settings = settings;
        }

        public void Start()
        {
            // Only sets a flag for QueryTags, unlike the SDK, where Start begins inventory on the
            // reader.
            started = true;
        }

        /// <summary>Reads the device's lines until it closes and raises TagsReported once with them.</summary>
        public void QueryTags()
        {
            if (!started)
                return;
            TagReport report = new TagReport();
            StreamReader lines = new StreamReader(connection.GetStream());
            string line;
            while ((line = lines.ReadLine()) != null)
            {
                string[] fields = line.Split(' ');
                Tag tag = new Tag { Epc = fields[0] };
                if (settings.Report.IncludeAntennaPortNumber)
                    tag.AntennaPortNumber = ushort.Parse(fields[1]);
                report.Tags.Add(tag);
            }
            if (TagsReported != null)
                TagsReported(this, report);
        }

        public void Stop()
        {
            started = false;
        }

        public void Disconnect()
        {
            if (connection != null)
                connection.Close();
            connection = null;
        }
    }
}

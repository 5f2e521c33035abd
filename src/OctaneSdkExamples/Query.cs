/*
 * Connects to an Impinj reader named by the IpAddress setting, applies reader settings, starts it
 * and forwards reported tags as text over the UDP socket from ClientSocket. QueryAndSend registers
 * OnTagsReported before Start, and the handler removes itself after handling one report, so a new
 * QueryAndSend call is needed to forward more. Stop and Disconnect act on the same static reader,
 * which every Query instance shares.
 */
using Impinj.OctaneSdk;
using log4net;
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;

namespace OctaneSdkExamples
{
    public class Query
    {
        private ILog log4 = LogManager.GetLogger("log4net");
        static ImpinjReader reader = new ImpinjReader();
        public void QueryAndSend()
        { 
                 try
            {
                string hostname = ConfigurationSettings.AppSettings["IpAddress"].ToString();
                reader.Connect(hostname);
                Settings settings = reader.QueryDefaultSettings();
                settings.Report.IncludeAntennaPortNumber = true;
                // Individual mode has the reader report tags as they are read, through the
                // TagsReported event.
                settings.Report.Mode = ReportMode.Individual;
                settings.ReaderMode = ReaderMode.AutoSetDenseReader;
                settings.SearchMode = SearchMode.DualTarget;
                settings.Session = 2;
                settings.Antennas.EnableAll();
                reader.ApplySettings(settings);

                reader.TagsReported += new ImpinjReader.TagsReportedHandler(OnTagsReported);
                reader.Start();
                reader.QueryTags();
            }
            catch (OctaneSdkException e)
            {
                
                log4.Fatal("Octane SDK exception:" + e.Message, e);
            }
            catch (Exception e)
            {
                
                log4.Fatal(e.Message);
            }
        } 

        /// <summary>
        /// 关闭
        /// </summary>
        public void Stop()
        {
            reader.Stop();
        }

        /// <summary>
        /// 取消连接
        /// </summary>
        public void Disconnect()
        {
            reader.Disconnect();
        }

        
        private void OnTagsReported(ImpinjReader sender, TagReport report)
        {
            // The list is new for each report, so duplicates are filtered only within one report,
            // not across reports.
            List<Tag> TagList = new List<Tag>();
            foreach (Tag tag in report)
            {
                if (!TagList.Contains(tag))
                {
                    string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // The fields are EPC, timestamp and antenna port joined by colons. The
                    // timestamp itself holds two colons, so a tag on port 1 yields EPC, date with
                    // hour, minutes, seconds, then 1: more than three colon-separated fields.
                    string text = string.Join(":", tag.Epc, time, tag.AntennaPortNumber);

                    // Encoding.Default uses the machine's ANSI code page, so the receiver must
                    // decode with that same page.
                    byte[] message = Encoding.Default.GetBytes(text);
                    ClientSocket.Instance.clientSocket.Send(message);  
                    TagList.Add(tag);
                }
              
            }
            // After this, further reports are ignored until QueryAndSend subscribes the handler
            // again.
            reader.TagsReported -= OnTagsReported;
            
        }

       

    }
}

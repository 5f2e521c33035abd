/*
 * Loads log4net configuration from the app config, then hands a ServiceTest instance to
 * ServiceBase.Run, which blocks until the service stops.
 */
using System.ServiceProcess;
using log4net.Config;

namespace WindowsServiceTest
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new ServiceTest() 
            };
            XmlConfigurator.Configure();
            ServiceBase.Run(ServicesToRun);
        }
    }
}

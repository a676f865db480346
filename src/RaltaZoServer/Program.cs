/*
 * Entry point that hands a RaltaZoServer instance to the Windows service control manager.
 */
using System.Data.SqlTypes;
using System.ServiceProcess;

namespace RaltaZo.Server
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new RaltaZoServer());
        }
 
    }
    
}

using System;

namespace CCUS.Extensibility
{
    /// <summary>
    /// The product's hooks, run by frmMain on load, before the uninstall and when it is done. For the
    /// Web Informer only the uninstall has work: it takes the NetSvc proxy out of the browsers, as
    /// CLRLink /release does. Init and Finish have nothing to do.
    /// </summary>
    public class Plugin
    {
        public void Init()
        {
        }

        public void Uninstall()
        {
            new alveTro.NetSvc.Config.Release().All(true);
        }

        public void Finish()
        {
        }
    }
}

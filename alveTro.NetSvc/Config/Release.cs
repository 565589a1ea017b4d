using System;

namespace alveTro.NetSvc.Config
{
    /// <summary>
    /// Takes the NetSvc proxy setting out of every installed browser again.
    /// </summary>
    public class Release
    {
        /// <param name="safeMode">true leaves a running browser untouched; false closes it first.</param>
        public void All(bool safeMode)
        {
            Proxy.All(false, safeMode);
        }
    }
}

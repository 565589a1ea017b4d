using System;

namespace alveTro.NetSvc.Config
{
    /// <summary>
    /// Points every installed browser at NetSvc.
    /// </summary>
    public class Activate
    {
        /// <param name="safeMode">true leaves a running browser untouched; false closes it first.</param>
        public void All(bool safeMode)
        {
            Proxy.All(true, safeMode);
        }
    }
}

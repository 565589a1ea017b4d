using System;

namespace alveTro.NetSvc
{
    /// <summary>
    /// Tells which version of this library is loaded.
    /// </summary>
    public class Compatibility
    {
        public string Version
        {
            get { return typeof(Compatibility).Assembly.GetName().Version.ToString(); }
        }
    }
}

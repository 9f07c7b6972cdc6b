/*
 * Keeps server-wide configuration state in one lazily created shared object that callers reach
 * through Instance and read or replace property by property.
 */
using System.Collections.Generic;

namespace X3000ControlCenterServer.Model.Global
{
    public sealed class ConfigurationContainer
    {
        private static ConfigurationContainer instance;

        /// <summary>
        /// Being private, only Instance constructs this; Settings starts as an empty list rather
        /// than null.
        /// </summary>
        private ConfigurationContainer()
        {
            Settings = new List<X3000_ControlCenterCommon.ControlCenterSettings>();
        }

        public static ConfigurationContainer Instance
        {
            get
            {
                // The first access creates the object; later accesses return that same one.
                if(instance == null)
                {
                    instance = new ConfigurationContainer();
                }
                return instance;
            }
        }

        public string WSNR { get; set; }

        public bool IsLocked { get; set; }

        public X3000_ControlCenterCommon.ControlCenterConfiguration Configuration { get; set; }

        public List<X3000_ControlCenterCommon.ControlCenterSettings> Settings { get; set; }
    }
}

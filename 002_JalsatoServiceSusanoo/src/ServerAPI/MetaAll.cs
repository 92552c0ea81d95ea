/*
 * Fetches start-up metadata from a fixed server address: web, CDN, real-time server and install
 * entries plus master data versions. OnReceive runs the shared status handling and stops if
 * maintenance was reported. If the web entry is missing it records the install URL; otherwise it
 * checks which master categories need loading. When restart is set, either case raises an error
 * through ErrorEngine.
 */
using System.Collections.Generic;
using Jalsato.Ville;
using Jalsato.Ville.LitJson;

namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class MetaAll : CommandBase<MetaAll.Request, MetaAll.Response>
    {
        public override string Server
        {
            get { return @"https://game-api.example/rest/"; }
        }

        /// <summary>
        /// Set only by the overridden maintenance hook below, which replaces the base version's
        /// throw.
        /// </summary>
        public bool IsMaintenance { get; protected set; }

        private bool restart;

        public MetaAll(bool restart)
        {
            this.restart = restart;
        }
                
        #region Request class
        public class Request : RequestBase<Request>
        {
            public uint device_type;
            public string client_version;

            public Request()
            {
                // Defaults to the ANDROID value and a fixed client version string; callers can
                // overwrite both before the request is sent.
                device_type = (uint)DeviceType.ANDROID;
                client_version = "1.1.2080";
            }
        }

        private enum DeviceType : int
        {
            EDITOR = 0,
            IPHONE = 1,
            ANDROID = 2
        }
        #endregion

        #region Response class
        public class Response : ResponseBase<Response>
        {
            public Dictionary<int, string> updateMasterCategories = new Dictionary<int, string>();

            /// <summary>
            /// Adds each category whose version MasterLoader reports as needing a load. The
            /// dictionary is not cleared here, so a second call keeps the entries from the first.
            /// </summary>
            public bool ShouldUpdateMaster()
            {
                foreach (var master in meta.master)
                {
                    if (MasterLoader.ShouldLoad(master.master_category, master.version))
                    {
                        updateMasterCategories[master.master_category] = master.version;
                    }
                }
                return updateMasterCategories.Count > 0;
            }

            #region Www class
            public Www www;
            public class Www
            {
                public string url;
            }
            #endregion

            #region Cdn class
            public Cdn cdn;

            public class Cdn
            {
                public string url;
            }
            #endregion

            #region RTS class
            public Rts rts;

            public class Rts
            {
                public string host;

                public int port;

                public string session_token;
            }
            #endregion

            public Install install;
            #region Install class
            public class Install
            {
                public string url;
            }

            public bool IsClientVersionWrong
            {
                get
                {
                    // A reply without a www entry counts as a wrong client version.
                    return www == null;
                }
            }

            #endregion

        }
        #endregion

        public override void OnReceive(string json, string request)
        {
            base.OnReceive(json, request);
            // In maintenance the base did not fill response, so nothing below may read it.
            if (IsMaintenance) return;

            // With no www entry the install URL is stored on AnimalMain, and only a restarting
            // caller gets an error.
            if (response.www == null)
            {
                AnimalMain.Instance.NeedUpdateApplicationFrom = response.install.url;
                if (restart)
                {
                    ErrorEngine.Try(() => { throw new SusanooException(MasterText.GetText(111000005), true); });
                }
            }
            else if (response.ShouldUpdateMaster() && restart)
            {
                // ShouldUpdateMaster runs before restart is checked, so updateMasterCategories is
                // filled even for a call that does not restart.
                ErrorEngine.Try(() => { throw new SusanooException(MasterText.GetText(111000006), true); });
            }
        }

        protected override void OnReceiveMaintenance(JsonData response)
        {
            // Unlike the base hook, this neither throws nor sets AnimalMain's maintenance flag.
            IsMaintenance = true;
        }
    }
}

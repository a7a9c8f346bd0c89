using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using System.Collections.Generic;

namespace Garlelio.Infrastructure.Models
{
    public class BootDataDb : BaseModel
    {
        public string ApiUrl { get; set; }
        public string CakeAccountApiEndpoint { get; set; }
        public string CakeAccountWebUrl { get; set; }
        public string Endpoint { get; set; }
        public string FrontendBaseUrl { get; set; }
        public string FrontendUrl { get; set; }
        public string ScreenShotsEndpoint { get; set; }
        public bool SelfHosted { get; set; }
        public string SocketUrl { get; set; }
        public string WebsocketEndpoint { get; set; }
        public string WindowsEndpoint { get; set; }
        public string TargetDatacenter { get; set; }
        public string Version { get; set; }
        public string WriteEndpoint { get; set; }

        public Dictionary<string, DataCenter> DataCenters { get; set; }

        public BootDataDb()
        {

        }
        public BootDataDb(BootData domainModel)
        {
            if (domainModel == null)
            {
                return;
            }

            id = Shared.Helpers.IdUtil.GenerateId();
            ApiUrl = domainModel.ApiUrl;
            CakeAccountApiEndpoint = domainModel.cakeAccountApiEndpoint;
            CakeAccountWebUrl = domainModel.cakeAccountWebUrl;
            Endpoint = domainModel.endpoint;
            FrontendBaseUrl = domainModel.frontendBaseUrl;
            FrontendUrl = domainModel.frontendUrl;
            ScreenShotsEndpoint = domainModel.screenShotsEndpoint;
            SelfHosted = domainModel.selfHosted;
            SocketUrl = domainModel.SocketUrl;
            TargetDatacenter = domainModel.targetDatacenter;
            Version = domainModel.version;
            WriteEndpoint = domainModel.writeEndpoint;
            // Null-conditional reads let any missing level (synchronization, websockets, apps,
            // windows) yield null instead of throwing; websockets set but apps null gives a
            // WebsocketEndpoint and a null WindowsEndpoint.
            WebsocketEndpoint = domainModel.synchronization?.websockets?.endpoint;
            WindowsEndpoint = domainModel.synchronization?.websockets?.apps?.windows?.endpoint;
            // A null or empty map becomes a new empty dictionary, so DataCenters is non-null after
            // this line; a non-empty map is assigned by reference, so later changes to it show
            // through both objects.
            DataCenters = domainModel.datacenters != null && domainModel.datacenters.Count > 0 ? domainModel.datacenters : [];
        }

        public BootData ToDomainModel()
        {
            var result = new BootData()
            {
                ApiUrl = ApiUrl,
                cakeAccountApiEndpoint = CakeAccountApiEndpoint,
                cakeAccountWebUrl =  CakeAccountWebUrl,
                endpoint = Endpoint,
                frontendBaseUrl = FrontendBaseUrl,
                frontendUrl = FrontendUrl,
                screenShotsEndpoint = ScreenShotsEndpoint,
                selfHosted = SelfHosted,
                SocketUrl = SocketUrl,
                targetDatacenter = TargetDatacenter,
                version = Version,
                writeEndpoint = WriteEndpoint
            };

            // The whole synchronization chain is always rebuilt, even when both endpoints are
            // null, so the result can be navigated down to windows.endpoint without null checks.
            result.synchronization = new Synchronization()
            {
                websockets = new Websockets()
                {
                    endpoint = WebsocketEndpoint,
                    apps = new Apps()
                    {
                        windows = new Windows()
                        {
                            endpoint = WindowsEndpoint
                        }
                    }
                }
            };

            // Same rule as the constructor: a null map, as in a record built from null input,
            // comes back as an empty dictionary.
            result.datacenters = DataCenters != null && DataCenters.Count > 0 ? DataCenters : [];

            return result;
        }
    }
}

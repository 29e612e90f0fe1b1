// The client of the update service and the data contract it returns, in the form a service
// reference gives. The service itself is not part of this project; its address is the endpoint
// BasicHttpBinding_IService in App.config.
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using PDA.LOGic.License;
using UpdateDistribution;

namespace WCFLicense
{
    /// <summary>
    /// The operations the client calls on the update service; WCF forms each request and reply from
    /// these signatures, so names, parameter order and types have to match the service's contract.
    /// </summary>
    [ServiceContract]
    public interface IService
    {
        [OperationContract]
        void Authenticate(string serviceKey);

        [OperationContract]
        int AddQuery(LicenseSerializable license);

        /// <summary>
        /// Returns a single Update, where the two operations below return arrays of them.
        /// </summary>
        [OperationContract]
        Update GetLatestEligibleUpdate(LicenseSerializable license);

        [OperationContract]
        Update[] GetAllEligibleUpdates(LicenseSerializable license);

        [OperationContract]
        Update[] GetAllIneligibleUpdates(LicenseSerializable license);

        /// <summary>
        /// Sends both the license and an Update back to the service and gets an int from it.
        /// </summary>
        [OperationContract]
        int AddDownload(LicenseSerializable license, Update update);

        [OperationContract]
        void UpdateDownloadComplete(int downloadKey);
    }

    /// <summary>
    /// Proxy for that contract: each method hands its arguments unchanged to the channel ClientBase
    /// opens and returns the service's reply, so faults and communication failures reach the caller
    /// as exceptions.
    /// </summary>
    public class ServiceClient : ClientBase<IService>, IService
    {
        /// <summary>
        /// The name picks a client endpoint from the application configuration, which gives the
        /// address and binding.
        /// </summary>
        public ServiceClient(string endpointConfigurationName) : base(endpointConfigurationName)
        {
        }

        public void Authenticate(string serviceKey)
        {
            Channel.Authenticate(serviceKey);
        }

        public int AddQuery(LicenseSerializable license)
        {
            return Channel.AddQuery(license);
        }

        public Update GetLatestEligibleUpdate(LicenseSerializable license)
        {
            return Channel.GetLatestEligibleUpdate(license);
        }

        public Update[] GetAllEligibleUpdates(LicenseSerializable license)
        {
            return Channel.GetAllEligibleUpdates(license);
        }

        public Update[] GetAllIneligibleUpdates(LicenseSerializable license)
        {
            return Channel.GetAllIneligibleUpdates(license);
        }

        public int AddDownload(LicenseSerializable license, Update update)
        {
            return Channel.AddDownload(license, update);
        }

        public void UpdateDownloadComplete(int downloadKey)
        {
            Channel.UpdateDownloadComplete(downloadKey);
        }
    }
}

namespace UpdateDistribution
{
    /// <summary>
    /// An update that the service offers
    /// </summary>
    [DataContract]
    public class Update
    {
        /// <summary>
        /// Data members are matched by name on the wire, so a property renamed here is left at its
        /// default when the service's reply is read.
        /// </summary>
        [DataMember]
        public Version Version { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string URL { get; set; }

        [DataMember]
        public int QueryKey { get; set; }
    }
}

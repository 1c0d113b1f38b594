using System;
using System.ServiceModel.Configuration;
using System.Net.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;

namespace Microsoft.Cryptography.WCF
{
    /// <summary>
    /// This class is a wrapped to register our ServiceCredentials as Configuration Element for the WCF Web.Config
    /// </summary>
    public class ServiceCredentialsConfigHandler : ServiceCredentialsElement, IServiceBehavior
    {
        /// <summary>
        /// The behavior type names this handler, not the ServiceCredentials type that
        /// CreateBehavior returns.
        /// </summary>
        public override Type BehaviorType
        {
            get
            {
                return typeof(ServiceCredentialsConfigHandler);
            }
        }

        /// <summary>
        /// Returns this namespace's ServiceCredentials so the service uses the certificate pinning
        /// token manager, with the configured certificates applied to it.
        /// </summary>
        protected override object CreateBehavior()
        {
            // create our own ServiceCredentials but apply the configuration that is in our config section 
            Microsoft.Cryptography.WCF.ServiceCredentials myServiceCredentials = new Microsoft.Cryptography.WCF.ServiceCredentials();
            // Copies the settings from this configuration element onto the new credentials before
            // the service uses them.
            this.ApplyConfiguration(myServiceCredentials);
            return myServiceCredentials;
        }

        #region IServiceBehavior Members

        /// <summary>
        /// The IServiceBehavior members do nothing; the work is done by the credentials that
        /// CreateBehavior returns.
        /// </summary>
        void IServiceBehavior.AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) {}

        void IServiceBehavior.ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }

        void IServiceBehavior.Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }
        
        #endregion
    }
}

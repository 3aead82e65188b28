/*
 * Hosts a WCF service and, once the standard configuration has been applied, attaches a
 * FlatWsdlBehavior and a WsdlAnnotationBehavior to each endpoint in the service description.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using WebServices.Common;

namespace TalvoNix.WebServices
{
    public class FlatWsdlServiceHost : ServiceHost
    {
        public FlatWsdlServiceHost()
            : base()
        {
        }

        public FlatWsdlServiceHost(Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
        }

        public FlatWsdlServiceHost(Object singletonInstance, params Uri[] baseAddresses)
            : base(singletonInstance, baseAddresses)
        {
        }

        protected override void ApplyConfiguration()
        {
            // The base call fills Description.Endpoints from configuration first, so the loop
            // below sees those endpoints. Endpoints added later through AddServiceEndpoint never
            // pass through it.
            base.ApplyConfiguration();
            InjectFlatWsdlExtension();
        }

        void InjectFlatWsdlExtension()
        {
            foreach (var endpoint in Description.Endpoints)
            {
                // Behaviors is keyed by type, so Add throws if configuration has already attached
                // either behavior to this endpoint.
                endpoint.Behaviors.Add(new FlatWsdlBehavior());
                endpoint.Behaviors.Add(new WsdlAnnotationBehavior());
            }
        }
    }
}

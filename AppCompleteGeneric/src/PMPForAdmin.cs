/*
 * Supplies admin EcoSpaces with a persistence mapper that sends all persistence over WCF to the
 * admin service on the configured server. The client's endpoint configuration depends on whether
 * the server uses SSL, and each time a channel factory is created the handler fills in the
 * username and password from AppCompleteAdminEcoSpace's static fields.
 */
using System;
using Eco.Persistence;
using Eco.Handles;
using Eco.Services;
using AppCompleteGenericCommon;
using Eco.Wcf.Client;
using Eco.Wcf;

namespace AppCompleteGeneric
{
    public class PMPForAdmin : PersistenceMapperProvider
    {
            PersistenceMapperWCFClient _thePMPClient;

            /// <summary>
            /// Default constructor suitable for the designer.
            /// </summary>
            /// 
            public PMPForAdmin()
            {
                _thePMPClient = new PersistenceMapperWCFClient();
                _thePMPClient.Uri = Common.GetServerUrl()
                    + "admin/AppCompleteGenericPMPWCF.svc";
                _thePMPClient.EndpointConfigurationName = "AppCompleteGeneric.AppCompleteGenericPMPWCF";
                // Without SSL, the _nossl endpoint configuration replaces the default one set just
                // above.
                if (!Common.ServerUsesSSL())
                    _thePMPClient.EndpointConfigurationName = "AppCompleteGeneric.AppCompleteGenericPMPWCF_nossl";
                // Credentials are added when each factory is created, so SetUserCredentials must
                // be called before the first factory is built for the new values to be used.
                _thePMPClient.WCFFactoryCreated += new EventHandler<WCFFactoryCreatedArgs>(_thePMPClient_WCFFactoryCreated);
                this.PersistenceMapper = _thePMPClient;

                this.EcoSpaceType = typeof(AppCompleteAdminEcoSpace);
            }

            void _thePMPClient_WCFFactoryCreated(object sender, WCFFactoryCreatedArgs e)
            {
                System.ServiceModel.Description.ClientCredentials cc = e.Factory.Endpoint.Behaviors.Find<System.ServiceModel.Description.ClientCredentials>();

                // When no user has been set, it signs in as "local" with the password generated
                // for this process.
                if (String.IsNullOrEmpty(AppCompleteAdminEcoSpace._user))
                {
                    cc.UserName.UserName = "local";
                    cc.UserName.Password = AppCompleteAdminEcoSpace.GetTheLocalGeneratedPWD();
                }
                else
                {
                    cc.UserName.UserName = AppCompleteAdminEcoSpace._user;
                    cc.UserName.Password = AppCompleteAdminEcoSpace._pwd;
                }
            }

            /// <summary>
            /// Returns a unique instance having properties and behaviors of PMPForAdmin.
            /// </summary>
            public static PMPForAdmin Instance
            {
                get { return GetInstance<PMPForAdmin>(); }
            }

            /// <summary>
            /// Register this ecospace on this thread, since the persistance requires an EcoSpace at construction time.
            /// </summary>
            static PMPForAdmin()
            {
                // Registers the EcoSpace type before any instance exists, because persistence
                // needs one at construction time.
                EcoSpace.RegisterEcoSpaceType(typeof(AppCompleteAdminEcoSpace));
            }

    }

}

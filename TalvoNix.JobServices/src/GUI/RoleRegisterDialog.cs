/*
 * Register dialog for roles that gives its RegisterController the role factory. It also passes
 * UserAccountRoleAssignmentFactory, but only when that factory is not marked
 * IsCloudObsoleteFactory.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.JobServices.GUI
{
	public class RoleRegisterDialog : StandardRegisterDialog
	{
		#region Constructors

        public RoleRegisterDialog() : base()
		{
		}
		#endregion

		#region InitRegisterDialog
        /// <summary>
        /// Replaces the base Init without calling it, so mJob, mFactory and mRegisterController are
        /// all set here. The factory passed in is always first in the array, ahead of the optional
        /// assignment factory.
        /// </summary>
        public override void Init(Job job, BusinessObjectFactory factory)
        {
            // Copy the essentials.
            mJob = job;
            mFactory = factory;

            // We need both the factory and its assignement factory
            List<BusinessObjectFactory> factories = new List<BusinessObjectFactory>();

            factories.Add(factory);

            if (!UserAccountRoleAssignmentFactory.GetFactory().IsCloudObsoleteFactory)
            {
                factories.Add(UserAccountRoleAssignmentFactory.GetFactory());
            }

            //Create the register controller	
            mRegisterController = new RegisterController
                (
                mJob, //Job
                this, //Owner
                factories.ToArray(), //Factory
                gridControl, //Grid Control
                null, //RelationshipFactories
                false
                );
        }
		#endregion
	}
}

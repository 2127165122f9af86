/*
 * Supplies this component by resolving ILegacySoftwareRemovalComponent from the shared Autofac
 * container, so its dependencies come from the container's registrations.
 */
using Autofac;
using Installer.Services.ComponentsServices.ComponentsCollector.ComponentModels.GeneralInterfaces;

namespace Installer.Services.ComponentsServices.ComponentsCollector.ComponentModels.LegacySoftwareRemoval
{
    public class LegacySoftwareRemovalComponentCreator : IComponentInstallerCreator
    {
        public IComponent CreateInstallerComponent()
        {
            return ContainerConfig.Container.Resolve<ILegacySoftwareRemovalComponent>();
        }
    }
}

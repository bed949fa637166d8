/*
 * Adds this module's registrations to the base bootstrapper's Unity container: the popup window
 * and a service type, plus chart and bitmap service interfaces mapped to their implementations.
 */
using Microsoft.Practices.Unity;
using UTT.DPI.Controls;
using UTT.DPI;
using UTT.DPI.SnapOn;
using MeterVerification.Source.Controls;

namespace MeterVerification
{
    public class Bootstrapper : SOLRELIO.UI.BootstrapperBase
    {
        public Bootstrapper()
        {
        }

        protected override void ConfigureContainer()
        {
            // Base registrations run first; anything registered below for the same type replaces
            // them.
            base.ConfigureContainer();

            // Register all custom user control

            // Register the custom version specific type
            Container.RegisterType<PopupWindow>(new ContainerControlledLifetimeManager());
            // ContainerControlledLifetimeManager gives one shared instance per container for this
            // type and the popup window, while the two interface mappings below use Unity's
            // default transient lifetime.
            Container.RegisterType<SOLRELIO.DortaTro.CompService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<SOLRELIO.Common.IChartService, ChartService>();
            Container.RegisterType<SOLRELIO.Common.IBitmapService, BitmapService>();
        }
    }
}

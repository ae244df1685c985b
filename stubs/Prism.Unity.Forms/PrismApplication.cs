// Stand-in for Prism.Unity.PrismApplication (Prism.Unity.Forms), written for MelroNex: the base
// of the app's App, with Unity as its container.
using Prism.Ioc;
using Prism.Unity.Ioc;

namespace Prism.Unity
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication()
            : base(null)
        {
        }

        protected PrismApplication(IPlatformInitializer initializer)
            : base(initializer)
        {
        }

        protected override IContainerExtension CreateContainerExtension()
        {
            return new UnityContainerExtension();
        }
    }
}

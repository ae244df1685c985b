// Stand-in for Prism.IPlatformInitializer (Prism.Forms), written for MelroNex: the Android head
// registers its platform services through it.
using Prism.Ioc;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}

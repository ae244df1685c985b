using System.Threading.Tasks;
using MelroNex.Models;

namespace MelroNex.Services
{
    /// <summary>
    /// Sign in with Apple, done by each platform's head through DependencyService.
    /// </summary>
    public interface IiOSAppleSignInService
    {
        Task<AppleAccount> SignInWithApple();

        void SignOut();
    }
}
